/*
 * Holds static state shared by the upgrade steps: RedgateHelper fills SkylineDiff and
 * UpdatesRequired, reads ShowDifferences, and reads DoUpgrade after the Differences dialog.
 */
using System.Drawing;
using System.Collections.Generic;

namespace Skyline.Upgrade.Classes
{
    public class Global
    {
        public class SkylineDbDiff
        {
            public string TableName;
            public Color Colour;
        }
        public static List<SkylineDbDiff> SkylineDiff;
        public static bool DoUpgrade;
        public static int UpdatesRequired;
        public static bool ShowDifferences;
    }
}
