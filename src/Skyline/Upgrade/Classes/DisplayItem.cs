using System.Drawing;

namespace Skyline.Upgrade.Classes
{
    /// <summary>
    /// A progress report from the upgrade worker: the task row to update (its tag), the new text
    /// and the new image.
    /// </summary>
    public class DisplayItem
    {
        public string Text;
        public int Tag;
        public Image Image;
    }
}
