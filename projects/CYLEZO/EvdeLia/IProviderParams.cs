namespace EvdeLia
{
	using System;	

	/// <summary>
	/// Summary description for IProviderParams interafce.
	/// </summary>
	public interface IProviderParams
	{
		/// <summary>
		/// Тип описателя.
		/// </summary>
		HANDLE_TYPE Handle_Type{get; set;}
		/// <summary>
		/// PIN-код
		/// </summary>
		string PIN{get; set;}
		/// <summary>
		/// A free-form string, separate from the Handle_Type enum.
		/// </summary>
		string Type{get; set;}
		/// <summary>
		/// Клонирование описателя
		/// </summary>
		/// <returns>Клон</returns>
		IProviderParams Clone();

		/// <summary>
		/// Метод дополнительной подготовки NKI-устрйства
		/// </summary>
		/// <param name="ignoreAlias">Псевдонимы NKI-устройств, которые должны быть исключены из процесса</param>
		/// <param name="keyLength">Желаемая длина ключа</param>
		/// <returns>Описатель подготовленного устройства</returns>
		IProviderParams ASKDevicePasswordCreateKey(string[] ignoreAlias, int keyLength);
		/// <summary>
		/// The remote interface used to carry out device operations for this handle.
		/// </summary>
		IAuthNKIRemoting Func {get;}
	}
}
