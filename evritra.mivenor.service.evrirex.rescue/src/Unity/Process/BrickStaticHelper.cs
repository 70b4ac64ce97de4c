/*
 * Two static helpers. One builds the ROM save location by joining the application's base directory
 * with the configured "saveRomPath" value. The other decides whether a file name looks like a
 * firehose ".mbn" programmer file.
 */
using evritra.mivenor.service.evrirex.flash.common.Services;
using evritra.mivenor.service.evrirex.rescue.manager;
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using evritra.mivenor.service.framework.services.Device;
using System.IO;

namespace evritra.mivenor.service.evrirex.rescue.Unity.Process
{
    public class BrickStaticHelper
    {


        public static string GetSaveRomPath()
        {

            string romPath = Configurations.GetConfig("saveRomPath");
            // Path.Combine returns the configured value alone when it is already rooted. Only a
            // relative setting ends up under the base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, romPath);
        }

        public static bool CheckFile(string fileName)
        {
            // The pattern is not anchored and is case-sensitive, and only the dot before "mbn" is
            // literal. For example, "prog_firehose_ddr.mbn" matches, while "FIREHOSE.mbn" does
            // not.
            if (Regex.IsMatch(fileName, ".*firehose.*\\.mbn"))
            {
                return true;
            }
            return false;
        }
    }
}
