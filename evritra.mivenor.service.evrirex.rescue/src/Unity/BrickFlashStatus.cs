namespace evritra.mivenor.service.evrirex.rescue.Unity
{
    /// <summary>
    /// 获取Rom包枚举
    /// </summary>
    public enum OperateType
    {
        OPERATE_ROM,  //ROM操作
        OPERATE_FILE  //文件操作
    }

    /// <summary>
    /// 按压设备方式
    /// </summary>
    public enum PressButtonDeviceType
    {
        PressUp,
        PressDown,
        PressBoth, 
        Other,
    }

    /// <summary>
    /// 按压指令执行方式
    /// USB_ADD_MINUS：先+，后-
    /// USB_ADD_PLUS：先-，后+
    /// USB_ADD_MINUS_PLUS：先+，后-，+
    /// </summary>
    public enum DeviceKeyEnterType
    {
        /// <summary>
        /// Enum names do not match their meaning, as the summary shows: USB_ADD_PLUS presses minus
        /// first, then plus.
        /// </summary>
        USB_ADD_MINUS,
        USB_ADD_PLUS,
        USB_ADD_MINUS_PLUS 
    }

    /// <summary>
    /// 解压Rom包状态
    /// </summary>
    public enum UnZipStatus
    {
        UNZIP_ALREADY_EXISTS,       //文件已解压过
        UNZIP_GETSIZE_FAILED,         //获取解压包大小失败
        UNZIP_SUCCESS,                //解压成功
        UNZIP_FAILED,                 //解压失败
        UNZIP_NOT_ENOUGH_DISK_SPACE,   //磁盘剩余空间不足
    }

    /// <summary>
    /// QDownload刷机状态
    /// </summary>
    public enum BrickFlashStatus
    {
        /// <summary>
        /// Default value; CheckData never produces it because unmatched lines return null instead.
        /// </summary>
        Unknown,                                    //未知
        ConfigValid,                                //配置文件状态有效
        ConfigInvalid,                              //配置文件无效
        WaitDut,                                    //等待设备
        Conntected,                                //设备连接成功
        DownloadStart,                              //开始下载Rom
        DownloadPercent,                            //Rom下载中
        /// <summary>
        /// Name is misspelled but referenced as written by the adapter; renaming needs all users
        /// updated.
        /// </summary>
        DownlloadSuccess,                           //Rom下载成功
        DownloadFailed,                             //Rom下载失败
        /// <summary>
        /// Arrives as its own line, with the numeric code carried in BrickFlashValue as text.
        /// </summary>
        DownloadErrorCode,                          //Rom下载失败错误码
        DownloadFinish,                              //Rom下载完成
    }

    /// <summary>
    /// 网络连接状态检查
    /// </summary>
    public enum BrickFlashNetWorkStatus
    {
        NETWORKCONNECTIONERROR,
        UNDEFINEERROR,
        SUCCESS
    }
}
