using evritra.mivenor.service.framework.services.Model;

namespace evritra.mivenor.service.evrirex.hostproxy
{
    /// <summary>What the host hands to its plug-ins.</summary>
    public static class HostProxy
    {
        public static UserService User { get; } = new UserService();
    }
}

namespace evritra.mivenor.service.framework.services.Model
{
    public class UserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>The signed-in user; user stays null until someone signs in.</summary>
    public class UserService
    {
        public UserInfo user { get; set; }
    }
}
