/*
 * Builds WPF context menus that mix fixed MainCommands entries with entries read from the native
 * Ash_Inet library. Each menu keeps a list of commands already added, and any later entry with the
 * same command is skipped. Each native caption and icon string is freed with ainet_FreeWideString
 * once it has been read, and also on the separator and duplicate paths.
 */
using BGR.Controls;
using BGRemover;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace BGR.classes
{
    public class ContextMenuFactory
    {
        #region variables

        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion variables

        #region constructor

        public ContextMenuFactory()
        {
        }

        #endregion constructor

        #region public static functions

        /// <summary>
        /// Fixed entries come first (settings, language, about), then the service items of type
        /// Settings. A service item whose command matches an entry already in the list is
        /// skipped.
        /// </summary>
        public static ContextMenu CreateMoreMenu()
        {
            // Shared by every add call below, so a duplicate is detected across both the fixed and
            // the native entries.
            List<MainCommands> aCommmandsInMenu = new List<MainCommands>();

            ContextMenu contextMenu = new ContextMenu();

            addContextMenuItem(contextMenu, MainCommands.settings, ref aCommmandsInMenu);
            addContextMenuItem(contextMenu, MainCommands.language, ref aCommmandsInMenu);
            addContextMenuItem(contextMenu, MainCommands.about, ref aCommmandsInMenu);

            // The count is asked of the native library again on each loop pass; an index is valid
            // only below the current count.
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.Settings) > 0)
            {
                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.Settings); i++)
                {
                    AddAshInetMenuItem(contextMenu,
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.Settings, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.Settings, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.Settings, i),
                        ref aCommmandsInMenu);
                }
            }

            return contextMenu;
        }

        /// <summary>
        /// Starts with the fixed feedback entry and a separator. After that come the native Help
        /// items, then the native MyPelmerel items, with duplicates skipped across all of them.
        /// </summary>
        public static ContextMenu CreatePelmerelMenu()
        {
            List<MainCommands> aCommmandsInMenu = new List<MainCommands>();

            ContextMenu contextMenu = new ContextMenu();
            addContextMenuItem(contextMenu, MainCommands.feedback, ref aCommmandsInMenu);
            addSeparator(contextMenu);

            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.Help) > 0)
            {
                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.Help); i++)
                {
                    AddAshInetMenuItem(contextMenu,
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.Help, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.Help, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.Help, i),
                        ref aCommmandsInMenu);
                }
            }

            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.MyPelmerel) > 0)
            {
                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.MyPelmerel); i++)
                {
                    AddAshInetMenuItem(contextMenu,
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.MyPelmerel, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.MyPelmerel, i),
                        Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.MyPelmerel, i),
                        ref aCommmandsInMenu);
                }
            }
            return contextMenu;
        }

        private static void addSeparator(ContextMenu contextMenu)
        {
            Separator separator = new Separator();
            // If the style resource is not found, the separator keeps its default style.
            Style separatorStyle = (Style)MainWindow.Instance.loadResource("SeparatorStyle");
            if (separatorStyle != null)
            {
                separator.Style = separatorStyle;
            }
            contextMenu.Items.Add(separator);
        }

        /// <summary>
        /// Each pointer passed in is freed by this method before it returns, whichever path the
        /// item takes.
        /// </summary>
        private static void AddAshInetMenuItem(ContextMenu contextMenu, Ash_Inet.Ash_Inet2.AinetMenuID nId, nint pCaption, nint pIconPath  , ref List<MainCommands> aCommmandsInMenu )
        {
            if (nId == Ash_Inet.Ash_Inet2.AinetMenuID.Seperator)
            {
                addSeparator(contextMenu);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(pCaption);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(pIconPath);
                return;
            }

            try
            {
                // The native id is cast and shifted by Globals.ainetprefix; for example, id 3
                // becomes command ainetprefix + 3.
                MainCommands command = (MainCommands)nId + Globals.ainetprefix;
                if (aCommmandsInMenu.Contains(command))
                {
                    Ash_Inet.Ash_Inet2.ainet_FreeWideString(pCaption);
                    Ash_Inet.Ash_Inet2.ainet_FreeWideString(pIconPath);
                    return;
                }

                // Recorded before the item is built, so an entry that fails later still blocks any
                // duplicate of its command.
                aCommmandsInMenu.Add(command);

                // The caption is copied into a managed string before its native buffer is freed.
                String sCaption = Marshal.PtrToStringUni(pCaption);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(pCaption);

                MainCommandsMenuItem menuItem = new MainCommandsMenuItem();

                

                menuItem.Header = sCaption;
                menuItem.MainCommand = command;
                menuItem.Click += MainWindow.Instance.ContextMenuItem_Click;

                menuItem.SetBinding(MenuItem.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));


                // A zero pointer gives a null string, so the item is added without an icon.
                String sIcon = Marshal.PtrToStringUni(pIconPath);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(pIconPath);

                if (sIcon != null)
                {                     
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // The icon string must be an absolute URI; a relative path throws, and the
                    // catch below then leaves the item out of the menu.
                    bitmap.UriSource = new Uri(sIcon, UriKind.Absolute);
                    bitmap.EndInit();

                    Image iconImage = new Image();
                    iconImage.Source = bitmap;
                    menuItem.Icon = iconImage;
                }

                contextMenu.Items.Add(menuItem);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a fixed command whose header is a translation object bound to the item's Header
        /// property and whose enabled state is bound through MainWindow. Commands already in the
        /// list are ignored.
        /// </summary>
        private static void addContextMenuItem(ContextMenu contextMenu, MainCommands command, ref List<MainCommands> aCommmandsInMenu)
        {
            if (aCommmandsInMenu.Contains(command))
            {
                return;
            }

            aCommmandsInMenu.Add(command);

            MainCommandsMenuItem menuItem = new MainCommandsMenuItem();
            
            menuItem.Header = Globals.GetMainCommandsTranslationObject(command, menuItem, MainCommandsMenuItem.HeaderProperty);
            menuItem.MainCommand = command;
            menuItem.Click += MainWindow.Instance.ContextMenuItem_Click;

            menuItem.SetBinding(MenuItem.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));

            // The icon name is built from the enum name. For example, MainCommands.settings gives
            // /Resources/icon_settings_16.png, so every fixed command needs a matching 16-pixel
            // resource.
            string sIcon = "/Resources/icon_" + command.ToString() + "_16.png";
            menuItem.Icon = new Image
            {
                Source = new BitmapImage(new Uri(sIcon, UriKind.Relative)),
                Stretch = System.Windows.Media.Stretch.Uniform,
                Width = 16
            };

            contextMenu.Items.Add(menuItem);
        }


        #endregion public static functions

    }
}
