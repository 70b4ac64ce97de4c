/*
 * Lazily created singleton holding fixed English message texts for the rescue flow: storage and
 * backup warnings, confirmations, country-code results and firmware-matching failures. Every text
 * is a readonly instance field, so it can't change after construction. Line breaks inside the
 * texts are written as \n.
 */
using System.Linq;

namespace evritra.mivenor.service.evrirex.rescue
{
    //for rescue plugin internally
    public class StaticResourceContent
    {
        /// <summary>
        /// Filled on first access to SingleInstance, with no locking.
        /// </summary>
        private static StaticResourceContent _singleInstance;

        public readonly string RESCUE_LESS_SIZE = "Insert SD card with 2G of free space.";
        public readonly string RESCUE_BACKUP_FILE_TITLE = "Have you backed up your data?";
        public readonly string RESCUE_BACKUP_FILE_CONTENT = "Flashing will delete SMS, contacts, call records and other data.";
        public readonly string RESCUE_CONFIRM_TITLE = "Sure you want to rescue?";
        /// <summary>
        /// Same wording as RESCUE_BACKUP_FILE_CONTENT, under a separate key.
        /// </summary>
        public readonly string RESCUE_CONFIRM_CONTENT = "Flashing will delete SMS, contacts, call records and other data.";
        public readonly string COUNTRYCODE_SETTING_SUCCESS_TITLE = "Country code set.\nFollow the tips to start device.";
        public readonly string COUNTRYCODE_SETTING_FAILED_TITLE = "Country code not set.\nPlease check device information.";
        public readonly string RESCUE_SUCCESS_TITLE = "Rescue completed.";

        /// <summary>
        /// Holds a {0} composite-format placeholder, so it must go through a format call with the
        /// device name before display. For example, "X1" gives "Your device is [X1]."
        /// </summary>
        public readonly string RESUCE_FASTBOOT_DEVICE_CONFIRM = "Information you input does not match connected device.\nYour device is [{0}].\n\nWant to use it?";
        public readonly string RESUCE_FASTBOOT_CONDITION_UNMATCHED = "Doesn't match the appropriate firmware.\nYou can try to select a firmware by yourself manually.";
        public readonly string RESUCE_FASTBOOT_CONDITION_UNMATCHED_EX = "Unable to match the appropriate firmware. Some key information cannot be read from the device.";
        /// <summary>
        /// The leading and trailing \n and the four-space indents are part of the text and change
        /// its layout when shown.
        /// </summary>
        public readonly string RESUCE_FASTBOOT_PARAMS_INCOMPLETE = "\n    Failed to match the connected device.\n    Reconnect device, then try again.\n";
        /// <summary>
        /// Names the 'Read current device' button by its label, so the text has to match that
        /// label.
        /// </summary>
        public readonly string RESUCE_CONDITION_UNMATCHED_EX = "Doesn't match the appropriate firmware.\nYou can try to connect the device in USB debugging mode, and then click 'Read current device' button.\nIf then still no matching one, this device isn't supported.";
        public readonly string RESUCE_REDADCURRENT_CONDITION_UNMATCHED_EX = "Doesn't match the appropriate firmware.\nYou can try to select a firmware by yourself manually.\nIf then still no matching one, this device isn't supported.";

        #region constructors
        /// <summary>
        /// A private constructor means SingleInstance is the only way to get an instance.
        /// </summary>
        private StaticResourceContent() { }

        public static StaticResourceContent SingleInstance
        {
            get
            {
                if (_singleInstance == null)
                {
                    _singleInstance = new StaticResourceContent();

                }
                return _singleInstance;
            }
        }
        #endregion
    }
}
