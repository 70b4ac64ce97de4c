/*
 * Constant strings that mark which kind of message a notification carries.
 */
namespace evritra.mivenor.service.framework.smartdevice
{
    /// <summary>
    /// Tag to identify message type
    /// </summary>
    public struct MessageTag
    {
        /// <summary>
        /// These are constants, so callers use them without creating a MessageTag.
        /// </summary>
        public const string START = "start";   
        public const string STEP = "step";
        public const string PROGRESS = "progress";
        public const string DATA = "data";
        public const string END = "end";
        public const string FINISH = "finish";   
    }
}
