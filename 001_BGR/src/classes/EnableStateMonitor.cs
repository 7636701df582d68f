/*
 * Tracks which UI elements should be enabled or visible, and hands out WPF bindings whose source
 * is this instance. Callers run Init for defaults and get bindings through getBindingFromCommand
 * or the getter methods. They then call UpdateEnableState whenever the image or edit state
 * changes; it rewrites five flags and raises PropertyChanged for each, so bound targets refresh.
 * Within this class, Disabled and Enabled keep their Init values.
 */
using BGR.classes;
using Common.Logging.Classes;
using LangID2.Interop;
using System.ComponentModel;
using System.Windows.Data;

namespace BGR.classes
{
    public class EnableStateMonitor : INotifyPropertyChanged
    {
        private Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public EnableStateMonitor()
        {
        }

        /// <summary>
        /// Assigns defaults without raising change notifications, because the auto-properties never
        /// raise the event. Targets that are already bound see these values only when they read
        /// them again.
        /// </summary>
        public void Init()
        {
            Disabled = false;
            Enabled = true;
            FileAvailable = false;
            FileNotAvailable = true;
            HasUnsavedChanges = false;
            MaskEditorHasChanges = false;
            MaskEditorHasResetEnabled = false;
        }

        /// <summary>
        /// These are plain auto-properties, so setting one does not notify bindings. Only
        /// UpdateEnableState announces changes, and only for the five file and edit flags.
        /// </summary>
        public bool Disabled { get; set; }
        public bool Enabled { get; set; }
        public bool FileAvailable { get; set; }
        public bool FileNotAvailable { get; set; }
        public bool HasUnsavedChanges { get; set; }
        public bool MaskEditorHasChanges { get; set; }
        public bool MaskEditorHasResetEnabled { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Each getter returns a new binding on the named flag with this instance as its source, so
        /// the target follows later UpdateEnableState notifications.
        /// </summary>
        public Binding GetMaskEditorHasResetEnabledBinding()
        {
            var binding = new Binding("MaskEditorHasResetEnabled");
            binding.Source = this;
            return binding;
        }

        public Binding GetMaskEditorHasChangesBinding()
        {
            var binding = new Binding("MaskEditorHasChanges");
            binding.Source = this;
            return binding;
        }

        public Binding GetStartScreenVisibilityBinding()
        {
            var binding = new Binding("FileNotAvailable");
            binding.Source = this;
            return binding;
        }

        /// <summary>
        /// Chooses the flag that gates a command. General commands bind to Enabled, zoom and editor
        /// commands need a valid image, clipboard and export need unsaved changes, and none binds
        /// to Disabled.
        /// </summary>
        public Binding getBindingFromCommand(MainCommands command)
        {
            Binding binding = null;

            switch (command)
            {
                case MainCommands.none:
                    {
                        binding = new Binding("Disabled");
                        break;
                    }

                case MainCommands.openfile:
                case MainCommands.exitprogram:
                case MainCommands.ovl_mirror_h:
                case MainCommands.ovl_mirror_v:
                case MainCommands.ovl_rotate_l:
                case MainCommands.ovl_rotate_r:
                case MainCommands.language:
                case MainCommands.settings:
                case MainCommands.help:
                case MainCommands.about:
                case MainCommands.feedback:
                case MainCommands.more:
                case MainCommands.pelmerel:
                    {
                        binding = new Binding("Enabled");
                        break;
                    }

                case MainCommands.zoom_plus:
                case MainCommands.zoom_minus:
                case MainCommands.zoom_fit:
                case MainCommands.editor_maskedit:
                case MainCommands.editor_changeBackground:
                    {
                        binding = new Binding("FileAvailable");
                        break;
                    }

                case MainCommands.clipboard:
                case MainCommands.exportas:
                    {
                        binding = new Binding("HasUnsavedChanges");
                        break;
                    }
            }

            // Commands not listed in the switch fall back to Disabled, so their targets receive
            // false.
            if (binding == null)
                binding = new Binding("Disabled");

            // Overrides the switch: a command whose numeric value contains every bit of
            // Globals.ainetprefix binds to Enabled, whatever case it matched above.
            if (((ulong)command & Globals.ainetprefix) == Globals.ainetprefix)
            {
                binding = new Binding("Enabled");
            }

            binding.Source = this;
            return binding;
        }

        /// <summary>
        /// Every derived flag is gated by bImageIsvalid. For example, a valid image with only mask
        /// editor edits makes HasUnsavedChanges and MaskEditorHasChanges true. An invalid image
        /// forces the three edit flags to false and FileNotAvailable to true, whatever the edit
        /// arguments say.
        /// </summary>
        public void UpdateEnableState(bool bHasUsavedChanges, bool bHasUnsavedEdits, bool HasUnsavedMaskEditorEdits, bool MaskEditorResetEnabled, bool bImageIsvalid)
        {
            FileAvailable = bImageIsvalid;
            FileNotAvailable = !bImageIsvalid;
            HasUnsavedChanges = bImageIsvalid && (bHasUsavedChanges || bHasUnsavedEdits || HasUnsavedMaskEditorEdits);
            MaskEditorHasChanges = bImageIsvalid && HasUnsavedMaskEditorEdits;
            MaskEditorHasResetEnabled = bImageIsvalid && MaskEditorResetEnabled;

            // Notifications are raised only after all assignments, so a handler reacting to any
            // one name already sees the complete new state.
            notifyPropertyChanged("FileAvailable");
            notifyPropertyChanged("FileNotAvailable");
            notifyPropertyChanged("HasUnsavedChanges");
            notifyPropertyChanged("MaskEditorHasChanges");
            notifyPropertyChanged("MaskEditorHasResetEnabled");
        }
    }
}
