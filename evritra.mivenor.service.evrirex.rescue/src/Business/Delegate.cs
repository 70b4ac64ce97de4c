using evritra.mivenor.service.evrirex.rescue.Entity;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    /// <summary>
    /// 下载状态变化代理
    /// </summary>
    public delegate void EventDownloadStatusChanged(RomEntity downloadinfo);
}
