namespace RenneVel
{
    /// <summary>
    /// Error code, 0 : success
    /// </summary>
    public enum ERRCODE : int
    {
        NOERR = 0,
        ERR_UnKnow,
        ERR_Opendevice,
        ERR_NoTXDevice,
        ERR_NoRXDevice,
        ERR_NoTXorRXDevice,
        ERR_RXOpenFail,
        ERR_RxPowerOn,
        ERR_IDGet,
        ERR_GetTXIDFail,
        ERR_GetRXIDFail,
        ERR_DeviceID_Abnormal,
        ERR_Get_ArbiterID,
        ERR_Pair,
        ERR_GetMACState,
        ERR_Antenna_No,
        ERR_rfSetTxPower,
        ERR_rfFixedChannelSetup,
        ERR_rfDynamicChannelSetup,
        ERR_Battery,
        ERR_Battery_Workaround,
        ERR_Get_lam2Name,
        ERR_Get_lam2SerialNumber,
        ERR_Get_lam2HWVersion,
        ERR_Get_lam2FWVersion,
        ERR_Get_Accessory_Mfg,
        ERR_Get_Accessory_Model,
        ERR_Get_Accessory_ProductName,
        ERR_Get_Accessory_SerialNum,
        ERR_Get_Accessory_HW,
        ERR_Get_Accessory_FW,
        ERR_Get_Accessory_AppID,
        ERR_Get_Accessory_EAPID,
    }

    public enum TestType
    {
        PCBATest,
        FGTest,
    }

    public enum AUDIOTYPE
    {
        AUDIO_WAV,
        AUDIO_MP3,
    }
}
