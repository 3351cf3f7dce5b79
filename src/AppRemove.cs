/*
 * Removes one installed application's registration, given its product ID as the only command-line
 * argument. After the user confirms an OK/Cancel warning, Main deletes that product's Uninstall
 * subkey tree first under the current-user hive, then under the local-machine hive, and keeps the
 * DisplayName read there. It then deletes the Programs start-menu shortcut named after that
 * display name. Each stage reports failure through Trace.Fail and carries on, so a registry error
 * still lets the shortcut step run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Galvira.AppBase
   {
   internal class AppRemove
      {
      private static void Main(string[] vArgs)
         {
         if ((vArgs==null) || (vArgs.Length!=1))
            {
            Trace.Fail("AppRemove: No command line argument given!");
            return;
            }

         String sAppProductID=null;
         String sAppDisplayName=null;

         sAppProductID=vArgs[0];
         if ((sAppProductID==null) || (sAppProductID==""))
            {
            Trace.Fail("AppRemove: AppProductID is null or empty!");
            return;
            }


         DialogResult aResult=MessageBox.Show("Das gewählte Programm wird vollständig entfernt. Dabei wird das Installationsverzeichnis mit seinem kompletten Inhalt gelöscht!", "Uninstall", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
         if (aResult!=DialogResult.OK)
            {
            return;
            }


         // Delete Uninstall registry entries
         try
            {
            // Both hives are opened writable because the helper deletes subtrees; an exception
            // from the first hive skips the second.
            String sUninstallPath=@"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey aUninstallKey=Registry.CurrentUser.OpenSubKey(sUninstallPath, true))
               {
               sAppDisplayName=_RemoveAppUninstallKey(aUninstallKey, sAppProductID);
               }

            using (RegistryKey aUninstallKey=Registry.LocalMachine.OpenSubKey(sUninstallPath, true))
               {
               String sDisplayName=_RemoveAppUninstallKey(aUninstallKey, sAppProductID);
               // The local-machine name wins only when that hive held the product key with a
               // DisplayName; otherwise the current-user name is kept.
               sAppDisplayName=(sDisplayName!=null)? sDisplayName : sAppDisplayName;
               }
            }
         catch
            {
            Trace.Fail("AppRemove: Failed to remove Uninstall registry entries!");
            }


         // delete start menu entry
         try
            {
            // With no DisplayName from either hive, no shortcut name is known and this step is
            // skipped.
            if (sAppDisplayName!=null)
               {
               String sStartMenu=Environment.GetFolderPath(Environment.SpecialFolder.Programs);
               if ((sStartMenu!=null) && (sStartMenu!=""))
                  {
                  sStartMenu=Path.Combine(sStartMenu, sAppDisplayName+".lnk");
                  File.Delete(sStartMenu);
                  }
               }
            }
         catch
            {
            Trace.Fail("AppRemove: Filed to remove start menu entry!");
            }
         }


      /// <summary>
      /// Returns the product's DisplayName, or null when the parent key is null, the product subkey
      /// is missing or it lacks the value.
      /// </summary>
      private static String _RemoveAppUninstallKey(RegistryKey aKey, string sAppProductID)
         {
         String sDisplayName=null;

         if (aKey!=null)
            {
            Boolean bProductExist=false;

            using (RegistryKey aAppProductKey=aKey.OpenSubKey(sAppProductID))
               {
               if (aAppProductKey!=null)
                  {
                  bProductExist=true;
                  sDisplayName=(String) aAppProductKey.GetValue("DisplayName");
                  }
               }

            // The product key is deleted only after its handle from the using block above is
            // closed.
            if (bProductExist)
               {
               aKey.DeleteSubKeyTree(sAppProductID);
               }
            }

         return sDisplayName;
         }
      }
   }
