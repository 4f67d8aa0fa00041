/*
 * Holds the client's style name and six status colours under "ClientOptions."-prefixed elements of
 * ClientOptions.xml in the application base directory. LoadConfig creates an instance and runs
 * LoadOptions. That lets the base class read the file through the overridden GetValueForLoading,
 * then fills any unset value with a fixed default. The base SaveConfig writes values back through
 * GetValueForSaving, and colours travel as "A;R;G;B" text in both directions.
 */
namespace CYLEZO.Options 
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;

  public class ClientOptions : BaseOptions
  {
    private const string OptionsPrefix = "ClientOptions";

    private string _styleName;
    private Color _accept;
    private Color _acceptWithError;
    private Color _deliver;
    private Color _deliverWithError;
    private Color _sent;
    private Color _sentWithError;

    public ClientOptions() : base(OptionsPrefix)
    {
      OptionsFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientOptions.xml");
    }

    #region Свойства

    public string StyleName
    {
      get { return _styleName; }
      set { _styleName = value; }
    }

    public Color Accept
    {
      get { return _accept; }
      set { _accept = value; }
    }

    public Color AcceptWithError
    {
      get { return _acceptWithError; }
      set { _acceptWithError = value; }
    }

    public Color Deliver
    {
      get { return _deliver; }
      set { _deliver = value; }
    }

    public Color DeliverWithError
    {
      get { return _deliverWithError; }
      set { _deliverWithError = value; }
    }

    public Color Sent
    {
      get { return _sent; }
      set { _sent = value; }
    }

    public Color SentWithError
    {
      get { return _sentWithError; }
      set { _sentWithError = value; }
    }

    #endregion

    #region Загрузка и сохранение конфигурации

    /// <summary>
    /// A Color is parsed from four semicolon-separated integers in alpha, red, green, blue order,
    /// so "255;0;0;255" gives opaque blue. Every other property type keeps the raw string, and null
    /// or empty input is passed on as an empty string.
    /// </summary>
    protected override object GetValueForLoading(string propertyValue, Type propertyType)
    {
      object result = propertyValue;
      if (string.IsNullOrEmpty(propertyValue)) result = string.Empty;
      if (propertyType == typeof (Color))
      {
        var components = Regex.Split(propertyValue, ";").Select(el => Convert.ToInt32(el)).ToArray();
        result = Color.FromArgb(components[0], components[1], components[2], components[3]);
      }
      return result;
    }

    /// <summary>
    /// null becomes an empty string whatever the property type. A Color is written as "A;R;G;B", so
    /// Color.Red is saved as "255;255;0;0", which GetValueForLoading reads back into the same
    /// components.
    /// </summary>
    protected override object GetValueForSaving(object value, Type propertyType)
    {
      object result = value;
      if (value == null) return string.Empty;
      if (propertyType == typeof (Color))
      {
        var color = (Color) value;
        result = string.Format("{0};{1};{2};{3}", color.A, color.R, color.G, color.B);
      }
      return result;
    }

    /// <summary>
    /// The defaults run after the base load, so they also cover a missing file, where the base
    /// returns before reading anything. A colour counts as unset while it still equals the empty
    /// default Color.
    /// </summary>
    protected override void LoadOptions()
    {
      base.LoadOptions();

      if (string.IsNullOrEmpty(StyleName)) StyleName = "Caramel";
      if (Sent == new Color()) Sent = Color.Blue;
      if (SentWithError == new Color()) SentWithError = Color.Red;
      if (Deliver == new Color()) Deliver = Color.Olive;
      if (DeliverWithError == new Color()) DeliverWithError = Color.Red;
      if (Accept == new Color()) Accept = Color.Green;
      if (AcceptWithError == new Color()) AcceptWithError = Color.Red;
    }

    public static ClientOptions LoadConfig()
    {
      var options = new ClientOptions();
      options.LoadOptions();
      return options;
    }
  }

  #endregion
}
