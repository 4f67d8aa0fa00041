namespace EvdeLia
{
    /// <summary>
	/// Тип описателя.
	/// </summary>
	public enum HANDLE_TYPE: int
	{
		/// <summary>
		/// Numbering starts at 1, so a default zero value matches no member.
		/// </summary>
		Unknown = 0x01, // Неизвестный обкект
		NKIService = 0x02, // Сервис для работы с NKI-устройством
		CryptoProvider = 0x03, // Криптографический провайдер с хеш-функцией
		CryptoProviderWithoutHash = 0x04, //Криптографический провайдер без хеш-функции

		// Names the loader and the plug-ins use for the same kinds.
		UNKNOWN = Unknown,
		HANDLE_TYPE_INVALID = Unknown,
		KEY_HANDLE = NKIService,
		SESSION_DEVICE = NKIService,
		PROV_HANDLE = CryptoProvider,
		SIGNING = CryptoProvider,
		ptEnterManualyOnlyLocal = CryptoProvider,
		HASH_HANDLE = CryptoProviderWithoutHash,
	}
}
