/*
 * Plain data holder pairing a stage name with a duration in seconds.
 */
using System.Windows.Forms;

namespace GalleRa.Tools
{
    sealed class LessonStage
    {
        internal string Name;
        internal int Seconds;
    }
}
