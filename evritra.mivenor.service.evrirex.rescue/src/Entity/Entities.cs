using System.Collections.Generic;
using evritra.mivenor.service.framework.download;

namespace evritra.mivenor.service.evrirex.rescue.Entity
{
    /// <summary>A ROM package of a model, downloaded as one file.</summary>
    public class RomEntity : AbstractDownloadInfo
    {
        /// <summary>The carrier the ROM is built for.</summary>
        public string Operator { get; set; }
    }

    public class HwCodeEntity
    {
        public string HwCode { get; set; }
    }

    /// <summary>A model and the hardware codes its ROMs fit.</summary>
    public class ModelNameEntity
    {
        public string ModelName { get; set; }
        public List<HwCodeEntity> HwCode { get; set; } = new List<HwCodeEntity>();
    }
}
