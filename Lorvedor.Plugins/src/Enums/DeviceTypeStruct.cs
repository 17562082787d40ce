namespace Lorvedor.Plugins.Enums
{
    /// <summary>
    /// DeviceType
    /// </summary>
    internal struct DeviceTypeStruct
    {
        /// <summary>
        /// Device is not connected, means either unknown or unconnected
        /// </summary>
        public const int NotConnected = -1;

        /// <summary>
        /// Unknown device type
        /// </summary>
        public const int Unknown = 0;

        #region ToF EVK-75123 Cube

        /// <summary>
        /// Base Module
        /// </summary>
        public const int Evk75123 = 0x31EE; // 12782 ; 0x2EE == 750 (EVK 75123)

        #endregion

        #region ToF EVK-75027

        /// <summary>
        /// Base Module
        /// </summary>
        public const int Evk75027 = 0x31FF; // 12799

        #endregion

        #region ToF EVK-7512x

        /// <summary>
        /// The value is 0x3000 plus 0x2EE. It must stay distinct from every other code here,
        /// including NotConnected and Unknown.
        /// </summary>
        public const int Evk7512xTofCcBa = 0x32EE;  // 13038; 0x2EE == 750 (EVK 7512x)

        #endregion
    }
}
