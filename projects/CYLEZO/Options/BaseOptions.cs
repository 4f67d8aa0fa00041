using System;
using System.IO;
using System.Reflection;

#region

using System.Xml.Linq;

#endregion

namespace CYLEZO.Options {
  /// <summary>
  /// Maps every public property of the derived class to a child element
  /// "&lt;prefix&gt;.&lt;PropertyName&gt;" (or "&lt;PropertyName&gt;" when no prefix is given) of a
  /// root "configuration" element, with the value kept in a "value" attribute.
  /// </summary>
  public class BaseOptions {
    protected string OptionsFileName;
    private readonly string optionsPrefix;

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public BaseOptions() { }

    /// <summary>
    /// Конструктор с префиксом конфигурационного файла
    /// </summary>
    /// <param name="optionsPrefix">Префикс конфигурационного файла</param>
    public BaseOptions(string optionsPrefix) {
      this.optionsPrefix = optionsPrefix;
    }

    /// <summary>
    /// Конструктор с именем конфигурационного файла и префиксом
    /// </summary>
    /// <param name="fullFileName">Имя конфигурационного файла</param>
    /// <param name="optionsPrefix">Префикс конфигурационного файла</param>
    public BaseOptions(string fullFileName, string optionsPrefix) {
      // Derived classes that use the prefix-only constructor must set this path themselves, since
      // saving and loading read it.
      OptionsFileName = fullFileName;
      this.optionsPrefix = optionsPrefix;
    }

    /// <summary>
    /// Возвращает значение параметра для размещения в соответствующее свойство объекта BaseOptions
    /// </summary>
    /// <param name="propertyValue">Значение параметра</param>
    /// <param name="propertyType">Тип свойства</param>
    /// <returns>Значение параметра для размещения в соответствующее свойство объекта BaseOptions</returns>
    protected virtual object GetValueForLoading(string propertyValue, Type propertyType) {
      object result;
      if (propertyType == typeof (bool)) {
        bool boolValue;
        // Unparseable or missing text loads as false rather than throwing.
        result = bool.TryParse(propertyValue, out boolValue) ? boolValue : false;
      } else if (propertyType == typeof (int)) {
        int intValue;
        // Unparseable or missing text loads as 0, so 0 doubles as "not set" for the defaults
        // applied in derived classes.
        result = int.TryParse(propertyValue, out intValue) ? intValue : 0;
      } else result = propertyValue;
      return result;
    }

    /// <summary>
    /// Возвращает значение для сохранения в файл конфигурации
    /// </summary>
    /// <param name="value">Исходное значение</param>
    /// <param name="propertyType">Тип свойства</param>
    /// <returns>Значение для сохранения в файл конфигурации</returns>
    protected virtual object GetValueForSaving(object value, Type propertyType) {
      object result = value;
      if (result == null) {
        // A null value becomes the type's neutral value so the attribute is always written.
        if (propertyType == typeof (bool))
          result = false;
        else if (propertyType == typeof (int))
          result = 0;
        else result = string.Empty;
      }
      return result;
    }

    /// <summary>
    /// Сохраняет соержимое свойств класса в конфигурационный файл
    /// </summary>
    public virtual void SaveConfig() {
      // create an XML Doc
      var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                             new XElement("configuration"));

      if (document.Root == null) return;

      // Only public properties are written, in reflection order, including ones with non-string
      // types that must round-trip through GetValueForLoading.
      foreach (var property in GetType().GetProperties()) {
        var value = GetValueForSaving(property.GetValue(this, null), property.PropertyType);
        document.Root.Add(new XElement(string.IsNullOrEmpty(optionsPrefix) ? property.Name : string.Format("{0}.{1}", optionsPrefix, property.Name), new XAttribute("value", value)));
      }
      document.Save(OptionsFileName);
    }

    /// <summary>
    /// Загружает содержимое конфигурационного файла в свойства класса
    /// </summary>
    protected virtual void LoadOptions() {
      // A missing file leaves all properties at their constructor values without error.
      if (!File.Exists(OptionsFileName)) return;
      var document = XDocument.Load(OptionsFileName);

      if (document.Root == null) return;
      foreach (var property in GetType().GetProperties()) {
        var propertyValue = string.Empty;
        var element = document.Root.Element(string.IsNullOrEmpty(optionsPrefix) ? property.Name : string.Format("{0}.{1}", optionsPrefix, property.Name));
        // Absent elements leave the property unchanged, so files written before a property existed
        // still load.
        if (element == null)
          continue;
        var attribute = element.Attribute("value");
        if (attribute != null) propertyValue = attribute.Value;
        // A present element with no "value" attribute loads as an empty string, which becomes
        // false or 0 for bool and int.
        property.SetValue(this, GetValueForLoading(propertyValue, property.PropertyType), null);
      }
    }
  }
}
