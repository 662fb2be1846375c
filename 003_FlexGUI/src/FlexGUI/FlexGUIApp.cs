using System;
using System.Windows.Forms;
using System.Xml.XPath;
using FlexControl;

namespace FlexGUI
{
   /// <summary>
   /// The App. GUI launcher for flexGUI.
   /// </summary>
   /// <remarks>
   /// <para>
   /// This class is the entry point of the flexGUI application during the
   /// GUI initialisation.<see cref="Go"/> method is the 'main' of this class.
   /// </para>
   /// <para>
   /// This class reads the &lt;flexgui&gt; &lt;global&gt; and &lt;gui&gt; element
   /// in the configuration file using the .Net XPath API.<br/>
   /// At the end of the initialisation step, this class creates one
   /// 'move able form GUI'.
   /// </para>
   /// </remarks>
   public class FlexGUIApp
   {
      private const string CONFIG_FILE = "flexgui.xml";

      [STAThread]
      public static void Main(string[] args)
      {
         new FlexGUIApp().Go(args);
      }

      /// <summary>
      /// The inits GUI, creates and shows a 'move able form GUI'.
      /// </summary>
      /// <param name="args">The command line argument of flexGUI.</param>
      /// <remarks>
      /// This method reads the configuration file ('flexgui.xml') and
      /// creates the 'move able form GUI' defined in &lt;flexgui&gt;
      /// element. When the GUI is created, it's shown to the user.
      /// </remarks>
      public void Go(string[] args)
      {
         FlexGUI flexgui;
         string configFile;
         bool   showConfig;
         // Stays null when no arguments are given; OverrideVariables then receives null.
         FlexValueList  list = null;

         try
         {
            configFile = CONFIG_FILE;
            showConfig = false;
            if (args != null && args.Length > 0)
            {
               char[] equal = {'='};
               list = new FlexValueList();
               for (int i = 0; i < args.Length; i++)
               {
                  // Splitting on every '=' means "a=b=c" gives three tokens; only the first two
                  // are used, so anything after a second '=' is dropped.
                  string[] tokens = args[i].Split(equal);
                  // An argument with no '=' is either the literal keyword "config" or a
                  // configuration file path; if several paths are given, the last one wins.
                  if (1 == tokens.Length)
                  {
                     if ("config" == tokens[0])
                     {
                        showConfig = true;
                     }
                     else
                     {
                        //config file
                        configFile = tokens[0];
                     }
                  }
                  else
                  {
                     // Each "name=value" argument becomes a variable entry, applied only after all
                     // <global> sections are read so the command line takes precedence.
                     list.Add(new FlexValue(null,
                                            "variable",
                                             tokens[0],
                                             tokens[1],
                                             null));
                  }
               }
            }

            // A missing or malformed file throws here and is reported by the catch below, not by
            // the invalid-configuration messages.
            XPathDocument    doc      = new XPathDocument(configFile);
            XPathNavigator   nav      = doc.CreateNavigator();
            XPathNodeIterator expNodeIterator;

            // Only the first <flexgui> element is used; any later ones are ignored.
            expNodeIterator = nav.Select("flexgui");
            if (expNodeIterator.MoveNext())
            {
               XPathNodeIterator tracingIterator = 
                                               expNodeIterator.Current.Select("tracing");
               // The tracing section is passed to the constructor so it is in effect before any
               // other section is read.
               if (tracingIterator.MoveNext())
               {
                  //first reads the tracing section to override
                  //the default configuration of the base control.
                  flexgui = new FlexGUI(expNodeIterator, tracingIterator);
               }
               else
               {
                  //Uses the default tracing configuration
                  flexgui = new FlexGUI(expNodeIterator, null);
               }
               if (null == flexgui)
               {
                  MessageBox.Show(null, "Fatal error while creating a flexGUI instance. " + 
                                        "Impossible to continue.", 
                                        "Error", 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Error);
                  return;
               }
               XPathNodeIterator globalIterator = expNodeIterator.Current.Select("global");
               // Every <global> element is read, in document order, so a later one can build on an
               // earlier one.
               while (globalIterator.MoveNext())
               {
                  flexgui.ReadGlobalSection(globalIterator);
               }

               //read the environment variable section from the command line argument
               flexgui.OverrideVariables(list);

               // With "config" on the command line, only the user settings dialog is shown and no
               // <gui> section is read.
               if (showConfig)
               {
                  flexgui.UserConfigShow(null, false);
               }
               else
               {
                  XPathNodeIterator guiIterator = expNodeIterator.Current.Select("gui");
                  while(guiIterator.MoveNext())
                  {
                     flexgui.ReadGuiSection(guiIterator, null);
                  }

                  // An empty form list means no main form was defined, which is reported as a
                  // configuration error.
                  if (flexgui.MainFormList.Count != 0)
                  {
                     // The first form in the list is treated as the main form.
                     FlexForm defaultForm = (FlexForm)(flexgui.MainFormList[0]);
                     defaultForm.IsMainForm = true;
                     // ShowDialog blocks until the main form closes, so Dispose runs only after
                     // the user has finished with the GUI.
                     defaultForm.ShowDialog();
                     flexgui.Dispose();
                  }
                  else
                  {
                     MessageBox.Show(null, "Invalid configuration file '" + configFile + "': " +
                                           "Can't find attribute 'mainform' of element <flexgui>", 
                                           "Error", 
                                           MessageBoxButtons.OK, 
                                           MessageBoxIcon.Error);
                     return;
                  }
               }
            }
            else
            {
               MessageBox.Show(null, "Invalid configuration file '" + configFile + "': " +
                                     "Can't find element <flexgui>", 
                                     "Error", 
               MessageBoxButtons.OK, 
               MessageBoxIcon.Error);
            }
         }
         catch(Exception e)
         {
            // Any failure during start-up ends here, and the full exception text is shown to the
            // user.
            MessageBox.Show(null,"Exception error during GUI initialization: [" + e.ToString() + "]", 
                     "Error", 
                     MessageBoxButtons.OK, 
                     MessageBoxIcon.Error);
         }
      }
   }
}
