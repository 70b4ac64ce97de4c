namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public enum RescueStatus { NO_Start, READY, LODING, SUCCESS, FAILE, SOFTBRIKE }
}
