/*
 * Holds process-wide settings as static fields and keeps the first open form's title in step with
 * the current file and its unsaved state. UpdateCaption marks unsaved changes by ending the title
 * with " *]", and ChangesNeedSaving reads that suffix back, so the title text serves as the shared
 * dirty flag. UpdateCaption uses versionNo, which only GetApplicationVersion sets, so that call
 * should come first or the version shows empty.
 */
using System;
using System.IO;
using System.Windows.Forms;
using talverio.logic;
namespace talverio
{
    public class global
    {
        public enum TOperatingMode : int
        {
            basic_mode = 0,
            expert_mode = 1,
        }

        public static float percent_warning;
        public static float percent_fail;
        public static TOperatingMode operating_mode;
        public static string filename;
        public static bool ui_being_updated;
        public static string invokationSrc;
        public static bool bHoneywellInclude;
        public static string versionNo;
        public static bool IsExtPsuFitted;
        public static bool enable_SYSIO_devices;
        public static bool SysIOSnd2AsAux;

        public static TPanel facp = null;
        public static byte max_remote_leds = 8;
        public static bool load_device_list = false;

        public static void UpdateCaption(bool change_made)
        {
            // While ui_being_updated is set, the title is left as it is, so a pending " *" mark is
            // neither added nor cleared.
            if (ui_being_updated)
                return;

            string caption = talverio.ui.ML.Tr("Loop & Battery Calculator") + " " + versionNo + " - [";
            if (string.IsNullOrEmpty(filename))
                caption += talverio.ui.ML.Tr("New file") + ".talverio";
            else
                caption += new FileInfo(filename).Name;

            // For example, a file named plant.talverio with change_made true ends the title with
            // "[plant.talverio *]".
            caption += change_made ? " *]" : "]";

            if (Application.OpenForms.Count > 0)
                Application.OpenForms[0].Text = caption;
        }

        public static string GetApplicationVersion()
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            versionNo = version.Major.ToString() + "." + version.Minor.ToString() + "A";
            return versionNo;
        }

        public static DialogResult ChangesNeedSaving()
        {
            // With no open forms this stays No, which reports nothing to save.
            DialogResult result = DialogResult.No;
            if (Application.OpenForms.Count > 0)
            {
                string caption = Application.OpenForms[0].Text;
                if (caption.EndsWith("*]"))
                {
                    string question;
                    if (!string.IsNullOrEmpty(filename))
                        question = talverio.ui.ML.Tr("Do you want to save the changes you made to") + " " + new FileInfo(filename).Name + "?";
                    else
                        question = talverio.ui.ML.Tr("Do you want to save the changes you made?");

                    // Yes, No or Cancel is returned unchanged for the caller to act on.
                    result = MessageBox.Show(question, talverio.ui.ML.Tr("Confirmation"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                }
                else
                {
                    result = DialogResult.No;
                }
            }
            return result;
        }
    }
}
