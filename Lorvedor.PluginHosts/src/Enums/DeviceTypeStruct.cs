namespace Lorvedor.PluginHosts.Enums
{
	/// <summary>
	/// Device kinds as int constants, not an enum, so values compare directly with raw integers.
	/// </summary>
	internal struct DeviceTypeStruct
	{
		/// <summary>
		/// Negative so it stays distinct from every detected device, including Unknown.
		/// </summary>
		public const int NotConnected = -1;
		public const int Unknown = 0;
        public const int Evk7512x = 12782; // Evk75121 or Evk75127 or Evk75125 or Evk75128
        public const int Evk75027 = 12799;
        public const int Evk7512xTofCcBa = 13038; // Evk75121 or Evk75127 or Evk75125 or Evk75128 in TOF CC (camera combined) mode using BA
    }
}
