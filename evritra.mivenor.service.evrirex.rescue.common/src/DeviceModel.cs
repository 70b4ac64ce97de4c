namespace evritra.mivenor.service.evrirex.rescue.common
{
    /// <summary>A device the user has registered, as kept in the user's options file.</summary>
    public class DeviceModel
    {
        public string id { get; set; }
        public string Brand { get; set; }
        public string Category { get; set; }
        public string ModelName { get; set; }
        public string TorlalioModelName { get; set; }
    }
}
