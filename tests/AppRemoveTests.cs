/*
 * Tests a product-removal program by writing throwaway uninstall entries into both the
 * current-user and local-machine hives, running the program's entry point in-process and checking
 * which entries remain. _AddProduct creates an entry with a fresh identifier in each hive. _Run
 * answers any dialog through a polling timer. Each test's finally block deletes its entries
 * whatever the outcome.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Galvira.AppBase.Tests
   {
   public class AppRemoveTests
      {
      private const String UninstallPath=@"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
      /// <summary>
      /// Every helper loops over both hives, so a test's expectation must hold in each hive
      /// separately.
      /// </summary>
      private static readonly RegistryKey[] Hives={Registry.CurrentUser, Registry.LocalMachine};

      // Runs the program's entry point as its user does; a dialog that opens is answered with the
      // given button. Returns whether a dialog opened.
      private static Boolean _Run(Boolean bOK, params String[] vArgs)
         {
         Boolean bShown=false;
         // A Windows Forms timer ticks only while this thread pumps messages, such as during the
         // program's dialog, so bShown stays false when the run ends without one.
         using (Timer aTimer=new Timer {Interval=200})
            {
            aTimer.Tick+=(s, e) =>
               {
               if (Application.OpenForms.Count>0)
                  {
                  bShown=true;
                  Form aForm=Application.OpenForms[0];
                  (bOK? aForm.AcceptButton : aForm.CancelButton).PerformClick();
                  }
               };
            aTimer.Start();
            Assembly.Load("AppRemove").EntryPoint.Invoke(null, new Object[] {vArgs});
            }
         return bShown;
         }

      private static String _AddProduct()
         {
         // Format "B" wraps the GUID in braces, so each run gets a subkey name no other entry
         // shares.
         String sID=Guid.NewGuid().ToString("B");
         foreach (RegistryKey aHive in Hives)
            {
            using (RegistryKey aKey=aHive.CreateSubKey(UninstallPath+sID))
               {
               aKey.SetValue("DisplayName", "Test "+sID);
               }
            }
         return sID;
         }

      private static Boolean _Exists(RegistryKey aHive, String sID)
         {
         using (RegistryKey aKey=aHive.OpenSubKey(UninstallPath+sID))
            {
            return aKey!=null;
            }
         }

      private static void _Remove(String sID)
         {
         foreach (RegistryKey aHive in Hives)
            {
            // Passing false makes a subkey that is already gone no error, so cleanup after a
            // successful removal does not throw.
            aHive.DeleteSubKeyTree(UninstallPath+sID, false);
            }
         }

      [Fact]
      public void OKRemovesTheProductFromBothHivesOnly()
         {
         // sOther is a second entry that must survive, showing the program removes only the named
         // product.
         String sID=_AddProduct(), sOther=_AddProduct();
         try
            {
            Assert.True(_Run(true, sID));
            foreach (RegistryKey aHive in Hives)
               {
               Assert.False(_Exists(aHive, sID));
               Assert.True(_Exists(aHive, sOther));
               }
            }
         finally
            {
            _Remove(sID);
            _Remove(sOther);
            }
         }

      [Fact]
      public void CancelKeepsTheProduct()
         {
         String sID=_AddProduct();
         try
            {
            Assert.True(_Run(false, sID));
            Assert.All(Hives, aHive => Assert.True(_Exists(aHive, sID)));
            }
         finally
            {
            _Remove(sID);
            }
         }

      public static readonly TheoryData<String[]> WrongArguments=new TheoryData<String[]> {new String[0], new[] {""}, new[] {"*", "*"}};

      // A wrong argument list ends the run before the dialog; "*" stands for an existing product.
      [Theory, MemberData(nameof(WrongArguments))]
      public void WrongArgumentsChangeNothing(String[] vArgs)
         {
         String sID=_AddProduct();
         try
            {
            // For example, {"*","*"} becomes two copies of sID, while new String[0] passes no
            // argument at all.
            Assert.False(_Run(false, Array.ConvertAll(vArgs, s => (s=="*")? sID : s)));
            Assert.All(Hives, aHive => Assert.True(_Exists(aHive, sID)));
            }
         finally
            {
            _Remove(sID);
            }
         }
      }
   }
