/*
 * Shows modal alert dialogs on the Mac through AppKit's NSAlert and converts the caller's
 * ButtonTypes flags into alert buttons and back. ShowDialog first turns the requested flags into
 * an ordered list of button titles. It builds and runs the alert on the main thread, then maps the
 * alert's positional return value to an index into that same list. The list order is what ties the
 * clicked button to the ButtonTypes value returned. Titles are turned back into enum values with
 * Enum.Parse, so each title must match a ButtonTypes member name.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.Dialogs;

namespace Sync.Desktop.Mac.Impl
{
    public class MacDialogManager : IDialogManager
    {
        public ButtonTypes? ShowDialog(
            string message,
            DialogType dialogType,
            string title = null,
            ButtonTypes buttons = ButtonTypes.Ok,
            ButtonTypes enabledButtons = ButtonTypes.Ok,
            ButtonTypes defaultButtons = ButtonTypes.Ok)
        {
            // Overwritten by the RunModal result inside the main-thread block.
            NSAlertButtonReturn result = NSAlertButtonReturn.Second;
            var alertButtonTitles = GetButtonsTitles(buttons);
            // InvokeOnMainThread runs the block on the main thread and waits for it, so result is
            // set by the time ParseDialogResult reads it; AppKit windows such as NSAlert must be
            // created and run on the main thread.
            NSApplication.SharedApplication.InvokeOnMainThread(
                () =>
                {

                    using (var alert = new NSAlert())
                    {
                        foreach (var alertButtonTitle in alertButtonTitles)
                        {
                            var button = alert.AddButton(alertButtonTitle);
                            // Converts the title back to its flag; this relies on GetStringValue
                            // returning text that Enum.Parse accepts as a ButtonTypes name,
                            // otherwise Parse throws.
                            var buttonType = (ButtonTypes)Enum.Parse(typeof(ButtonTypes), alertButtonTitle);
                            // Enabled states are applied only when enabledButtons shares at least
                            // one flag with buttons; then each button is enabled exactly when its
                            // own flag is in enabledButtons. Example: buttons Yes|No with
                            // enabledButtons Yes disables No, while the default enabledButtons Ok
                            // has no overlap with Yes|No and leaves both enabled.
                            if ((enabledButtons & buttons) != 0)
                            {
                                button.Enabled = (enabledButtons & buttonType) != 0;
                            }
                            // Same overlap test for the Return key. A button whose flag is in
                            // defaultButtons gets Return, and any other button already carrying
                            // Return loses it, since NSAlert gives the first added button Return
                            // by default. Example: Yes|No with defaultButtons No moves Return from
                            // Yes to No.
                            if ((defaultButtons & buttons) != 0)
                            {
                                if ((defaultButtons & buttonType) != 0)
                                {
                                    button.KeyEquivalent = "\r";
                                }
                                else if (button.KeyEquivalent == "\r")
                                {
                                    button.KeyEquivalent = string.Empty;
                                }
                            }
                        }
                        alert.AlertStyle = ParseDialogType(dialogType);
                        // With a title, the title becomes the bold message text and message moves
                        // to the informative text below it; without one, message alone is the
                        // message text.
                        if (!string.IsNullOrEmpty(title))
                        {
                            alert.MessageText = title;
                            alert.InformativeText = message;
                        }
                        else
                        {
                            alert.MessageText = message;
                        }
                        // RunModal returns the positional NSAlertButtonReturn code of the clicked
                        // button, which ParseDialogResult maps back using the same title order.
                        result = (NSAlertButtonReturn)(long)alert.RunModal();
                    }
                });

            return ParseDialogResult(result, alertButtonTitles);
        }

        public string ChooseFolderPath(string initialPath, bool addSyncFolderName = true)
        {
            return null;
        }

        /// <summary>
        /// Error and Critical share the critical style; unknown values fall back to informational.
        /// </summary>
        private NSAlertStyle ParseDialogType(DialogType dialogType)
        {
            switch (dialogType)
            {
                case DialogType.Warning:
                    return NSAlertStyle.Warning;
                case DialogType.Error:
                case DialogType.Critical:
                    return NSAlertStyle.Critical;
                case DialogType.Information:
                    return NSAlertStyle.Informational;
                default:
                    return NSAlertStyle.Informational;
            }
        }

        /// <summary>
        /// Titles are added in a fixed order (Yes, Ok, No, Cancel, Retry, Close), whatever the flag
        /// values are, and that order fixes which alert position each button gets. More than three
        /// selected flags throws before any UI is shown.
        /// </summary>
        private List<string> GetButtonsTitles(ButtonTypes buttons)
        {
            var titles = new List<string>();
            if ((buttons & ButtonTypes.Yes) != 0)
            {
                titles.Add(ButtonTypes.Yes.GetStringValue());
            }
            if ((buttons & ButtonTypes.Ok) != 0)
            {
                titles.Add(ButtonTypes.Ok.GetStringValue());
            }
            if ((buttons & ButtonTypes.No) != 0)
            {
                titles.Add(ButtonTypes.No.GetStringValue());
            }
            if ((buttons & ButtonTypes.Cancel) != 0)
            {
                titles.Add(ButtonTypes.Cancel.GetStringValue());
            }
            if ((buttons & ButtonTypes.Retry) != 0)
            {
                titles.Add(ButtonTypes.Retry.GetStringValue());
            }
            if ((buttons & ButtonTypes.Close) != 0)
            {
                titles.Add(ButtonTypes.Close.GetStringValue());
            }
            if (titles.Count > 3)
            {
                throw new ArgumentException("More then tree buttons are not supported");
            }
            return titles;
        }

        /// <summary>
        /// Maps the first, second and third alert positions to indexes 0, 1 and 2 of the title
        /// list. Example: Ok|Cancel gives [Ok, Cancel], so a Second return yields
        /// ButtonTypes.Cancel; any other code throws ArgumentException.
        /// </summary>
        private ButtonTypes ParseDialogResult(NSAlertButtonReturn dialogResult, List<string> buttonTitles)
        {
            if (dialogResult == NSAlertButtonReturn.First)
            {
                return (ButtonTypes)Enum.Parse(typeof(ButtonTypes), buttonTitles[0]);

            }
            if (dialogResult == NSAlertButtonReturn.Second)
            {
                return (ButtonTypes)Enum.Parse(typeof(ButtonTypes), buttonTitles[1]);
            }
            if (dialogResult == NSAlertButtonReturn.Third)
            {
                return (ButtonTypes)Enum.Parse(typeof(ButtonTypes), buttonTitles[2]);
            }
            throw new ArgumentException("Wrong result");
        }
    }
}
