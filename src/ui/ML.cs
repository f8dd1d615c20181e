/*
 * Translates user-interface text through two DataTables whose columns are named by three-letter
 * ISO language codes, reading the column that matches the current thread's culture. Assigning
 * either table recomputes a flag that says whether it has a column for that culture, and every
 * lookup checks the flag first. String lookups match the main table's "native" column and
 * otherwise the device table's "eng" column. The form overloads walk control trees and replace
 * non-empty Text. Because the flags are set only on assignment, a later culture change needs the
 * tables assigned again.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading;

namespace talverio.ui
{
   public static class ML
   {
      private const string AustrianThreeLetterWindowsLanguageName = "DEA";
      private const string AustrianGermanThreeLetterISOLanguageName = "deu";

      private static DataTable tbl_ui;
      static public bool locale_translation = false;
      static public System.Data.DataTable TranslationTable
      {
         get
         {
            return tbl_ui;
         }
         set
         {
            tbl_ui = value;
            // A null table turns lookups off; otherwise the flag reflects the culture current at
            // the moment of assignment.
            if (tbl_ui == null)
               locale_translation = false;
            else
               locale_translation = tbl_ui.Columns.Contains(System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName);
         }
      }
      private static DataTable tbl_ui_device_list;
      static public bool locale_translation_device_list = false;
      static public System.Data.DataTable TranslationDeviceTable
      {
         get
         {
            return tbl_ui_device_list;
         }
         set
         {
            tbl_ui_device_list = value;
            if (tbl_ui_device_list == null)
               locale_translation_device_list = false;
            else
               locale_translation_device_list = tbl_ui_device_list.Columns.Contains(System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName);
         }
      }

      static private string EscapeFilterValue(string value)
      {
         if (value == null)
            return null;
         // Doubling single quotes keeps the value a literal inside the RowFilter expression, so
         // "Don't" becomes 'Don''t' instead of ending the quoted string early.
         return value.Replace("'", "''");
      }

      static public string Tr(string translation)
      {
         if (ML.locale_translation)
         {
            DataView dv_ui = new DataView(tbl_ui);
            dv_ui.RowFilter = "native='" + EscapeFilterValue(translation) + "'";

            // Because the inequalities are joined by OR, translation is skipped only when both the
            // ISO name is "deu" and the Windows name is "DEA".
            if (System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName != AustrianGermanThreeLetterISOLanguageName ||
               System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName != AustrianThreeLetterWindowsLanguageName)
            {
               // The main table's match is used only while global.load_device_list is false; if
               // that flag is set or no row matched, the device table is searched by English text.
               if (dv_ui.Count > 0 && (!global.load_device_list))
               {
                  // A DBNull cell leaves the input text unchanged, so untranslated entries fall
                  // back to the key itself.
                  if (dv_ui[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName] != DBNull.Value)
                     translation = (string)dv_ui[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName];
               }
               else
               {
                  if (locale_translation_device_list)
                  {
                     DataView dv = new DataView(tbl_ui_device_list);
                     dv.RowFilter = "eng='" + EscapeFilterValue(translation) + "'";
                     if (dv.Count > 0)
                     {
                        if (dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName] != DBNull.Value)
                           translation = (string)dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName];
                     }
                  }
               }
            }
         }

         return translation;
      }

      static public string Tr(int dxdbref, string translation)
      {
         if (ML.locale_translation_device_list)
         {
            DataView dv = new DataView(tbl_ui_device_list);
            // The numeric reference is compared as a quoted string against the Native column; only
            // when no row matches is the lookup retried by English text.
            dv.RowFilter = "Native='" + dxdbref + "'";
            if (dv.Count > 0)
            {
               if (dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName] != DBNull.Value)
                  translation = (string)dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName];
            }
            else
            {
               dv = new DataView(tbl_ui_device_list);
               dv.RowFilter = "eng='" + EscapeFilterValue(translation) + "'";
               if (dv.Count > 0)
               {
                  if (dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName] != DBNull.Value)
                     translation = (string)dv[0][System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName];
               }
            }
         }

         return translation;
      }

      static private void Tr(Control the_control)
      {
         if (the_control != null)
         {
            // Empty text is skipped, and nested children are reached by recursion, so every
            // control in the tree is visited.
            if (the_control.Text != "")
            {
               the_control.Text = ML.Tr(the_control.Text);
            }

            if (the_control.HasChildren)
            {
               foreach (Control ctrl in the_control.Controls)
               {
                  Tr(ctrl);
               }
            }
         }
      }

      /// <summary>
      /// Only the controls are translated, not the form's own Text.
      /// </summary>
      static public void Tr(Form the_form)
      {
         foreach (Control ctrl in the_form.Controls)
         {
            Tr(ctrl);
         }
      }

      /// <summary>
      /// Retranslates every form open at the time of the call; forms opened later need their own
      /// call.
      /// </summary>
      static public void Tr()
      {
         foreach (Form the_form in Application.OpenForms)
         {
            Tr(the_form);
         }
      }
   }
}
