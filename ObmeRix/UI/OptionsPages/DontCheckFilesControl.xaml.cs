/*
 * Edits two string-array settings of an options page, FileNameMasks and PathMasks, as a WPF tree,
 * and reads and writes them on the page by reflection using the property name. Each time the page
 * opens, the tree is rebuilt with one parent node per setting, one child row per stored mask and a
 * trailing empty row. A non-empty delayed edit of the empty row writes the non-empty values back
 * and rebuilds the rows. Clearing a row and leaving it, or clicking its delete button, removes it
 * and writes the rest back. Key handlers on the text boxes and the tree move focus between rows
 * and groups, with focus changes queued at ContextIdle so containers exist first. The flags
 * IsLoadPage, IsClosePage and IsMoveCursor are shared by these handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BelraVex.ObmeRix.UI.OptionsPages
{
    using System.ComponentModel;

    using BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles;

    /// <summary>
    /// Логика взаимодействия для DontCheckFilesControl.xaml
    /// </summary>
    [ComVisible(false)]
    public partial class DontCheckFilesControl
    {
        /// <summary>
        /// Parent page whose open and close events drive reloading, and whose mask properties are
        /// read and written through GetPropertyOptionsPage.
        /// </summary>
        private OptionsPageDontCheckFiles _optionsPage;
        /// <summary>
        /// When false, the next row-focus forwarding leaves the caret where it is instead of moving
        /// it to the end; set false by a mouse click and reset to true after each forwarding.
        /// </summary>
        private bool IsMoveCursor { get; set; }
        /// <summary>
        /// True from page opening until the one-second timer clears it; TextBox_TextChanged skips
        /// footer updates while it is set.
        /// </summary>
        private bool IsLoadPage { get; set; }
        /// <summary>
        /// Set when the page is closing, so emptied rows are no longer removed on lost focus;
        /// cleared again on the next opening.
        /// </summary>
        private bool IsClosePage { get; set; }

        /// <summary>
        /// Index in this array is the IndexProperty of each parent view model, the container index
        /// of its parent node, and the text of its header; the last group is at Length - 1, which
        /// is 1 here.
        /// </summary>
        private string[] namePropertes = new string[]{ "FileNameMasks", "PathMasks"};
        /// <summary>
        /// Static, so one lock is shared by every instance of this control; NextTextBox takes it
        /// before queuing a focus move and releases it in the queued callback.
        /// </summary>
        private static object lockKeyPool = new object();

        /// <summary>
        /// The control stays bound to one page: it subscribes to that page's open and close events,
        /// and every later read or write of mask values goes to that page.
        /// </summary>
        public DontCheckFilesControl(OptionsPageDontCheckFiles parentPage)
        {
            InitializeComponent();
            PreviewKeyDown += Helper.currentUserControl_PreviewKeyDown;
            PreviewMouseDown += Helper.currentUserControl_PreviewMouseDown;

            _optionsPage = parentPage;
            _optionsPage.PreviewOpenPage += OptionsPageDontCheckFiles_PreviewOpenPage;
            _optionsPage.PreviewClosePage += OptionsPageDontCheckFiles_PreviewClosePage;
        }

        /// <summary>
        /// Resets both page flags, reloads the rows from the page, and starts the one-second window
        /// during which IsLoadPage stays true.
        /// </summary>
        private void OptionsPageDontCheckFiles_PreviewOpenPage(object sender, EventArgs e)
        {
            IsLoadPage = true;
            IsClosePage = false;
            ReloadLoadAllItemsToProperties();

            //Потому что после открытия страницы TextBox выделяет весь текст и при контекстном переходи по клавишам - он случайно записывает свой текст через AddNewMask().
            new Timer(delayTimerData =>
            {
                // The Timer constructor with only a callback passes the timer itself as the state,
                // so the callback can dispose it; due time 1000 and period 0 make it fire once, on
                // a pool thread, hence the dispatch to the UI thread.
                Dispatcher.BeginInvoke(new Action(() => { IsLoadPage = false; }));
                ((Timer)delayTimerData).Dispose();
            }).Change(1000, 0);
        }

        /// <summary>
        /// Only raises the flag; the rows and the page values are left as they are.
        /// </summary>
        private void OptionsPageDontCheckFiles_PreviewClosePage(object sender, EventArgs e)
        {
            IsClosePage = true;
        }

        /// <summary>
        /// Registers the focus and Tab callbacks with Helper, which decides when they are called.
        /// </summary>
        private void DontCheckFilesControl_Loaded(object sender, RoutedEventArgs e)
        {
            CallbacksReceiveEvents callbacksReceiveEvents = new CallbacksReceiveEvents();
            callbacksReceiveEvents.GotFocuse += CallbacksReceiveEvents_GotFocuse;
            callbacksReceiveEvents.KeyTab += CallbacksReceiveEvents_KeyTab;
            callbacksReceiveEvents.KillFocuse += CallbacksReceiveEvents_KillFocuse;

            Helper.InitializeUserControlForOptionsWindowsVisualStudio(sender as UserControl, callbacksReceiveEvents);
        }

        /// <summary>
        /// Runs when focus leaves the page; it always returns false.
        /// </summary>
        private bool CallbacksReceiveEvents_KillFocuse()
        {
            if (IsClosePage == false)
            {
                // At this point the keyboard focus is still on the element being left, so an empty
                // mask box can be found here.
                TextBox textBox = Keyboard.FocusedElement as TextBox;
                
                if (textBox != null && textBox.Text == string.Empty)
                {
                    // Unhooks the box's LostFocus handler so that handler does not also remove the
                    // same row with a focus move.
                    textBox.LostFocus -= TextBoxItemMasks_LostFocus;
                    // When focus leaves the page, an empty entry is dropped and the list rebuilt
                    // without moving focus. No focus is set because the page itself is losing
                    // focus.
                    RemoveOption(textBox, false);
                }
            }

            return false;
        }

        /// <summary>
        /// When focus arrives other than by mouse, the first group's parent node receives it once
        /// the dispatcher reaches ContextIdle; it always returns true.
        /// </summary>
        private bool CallbacksReceiveEvents_GotFocuse(bool afterMouseDown)
        {
            if (afterMouseDown == false)
            {
                // Deferred so the tree containers have been generated; if the first container is
                // missing, nothing is focused.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    TreeViewItem treeViewItem = treeViewOptions.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                    if (treeViewItem != null)
                        treeViewItem.Focus();
                }));
            }
            return true;
        }

        /// <summary>
        /// Нажат TAB не только в нужном TreeView, но и во всём дереве
        /// true - запрещает шину событий передачи TAB (не перемещает фокус на другой элемент)
        /// </summary>
        private bool CallbacksReceiveEvents_KeyTab()
        {
            // Returns false to let Tab leave the tree only at its edges: forward from a row of the
            // last group, backward from the first parent node, or forward from the last parent
            // node. Example with two groups: Tab on a row of PathMasks (index 1) returns false,
            // while Tab on a row of FileNameMasks returns true. Errors are reported and also give
            // true.
            try 
            {
                ViewModelItemOptionsPageDontCheckFiles viewModel = treeViewOptions.SelectedItem as ViewModelItemOptionsPageDontCheckFiles;

                if (viewModel != null)
                {
                    // For child rows, only forward Tab from the last group escapes; Shift+Tab from
                    // a row is handled in textBoxItemMasks_PreviewKeyDown.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && viewModel.ParentViewModel.IndexProperty == namePropertes.Length - 1)
                        return false;
                }
                else
                {
                    ViewModelOptionsPageDontCheckFiles viewModelParent = treeViewOptions.SelectedItem as ViewModelOptionsPageDontCheckFiles;

                    if (viewModelParent != null)
                    {
                        // && binds tighter than ||, so the condition reads: Shift on the first
                        // group, or no Shift on the last group.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && viewModelParent.IndexProperty == 0 || (Keyboard.Modifiers & ModifierKeys.Shift) == 0 && viewModelParent.IndexProperty == namePropertes.Length - 1)
                            return false;
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh parent view model for every name in namePropertes, reading its current
        /// string array from the page. Each gets one row per value plus an empty row, and the list
        /// replaces the tree's ItemsSource.
        /// </summary>
        private void ReloadLoadAllItemsToProperties()
        {
            List<ViewModelOptionsPageDontCheckFiles> combinePropertyList = new List<ViewModelOptionsPageDontCheckFiles>();

            for (int countProp = 0; countProp < namePropertes.Length; countProp++)
            {
                PropertyInfo propertyInfo = GetPropertyOptionsPage(countProp);
                // The property is expected to hold a string array; ConvertItemToViewModel reads
                // its Length.
                string[] options = propertyInfo.GetValue(_optionsPage, null) as string[];
                ViewModelOptionsPageDontCheckFiles viewModelSubSettings = new ViewModelOptionsPageDontCheckFiles(countProp);

                viewModelSubSettings.Header = namePropertes[countProp];

                // Without the options attribute the explorer button is collapsed.
                var attr = Helper.GetAttribute<DontCheckFilesOptionsAttribute>(propertyInfo);
                viewModelSubSettings.IsVisibleButtonExplorer = attr == null ? Visibility.Collapsed : attr.VisibilityButtonExplorer;
                // Null-conditional access makes a missing attribute give false, so that group is
                // validated as paths.
                viewModelSubSettings.IsFileName = attr?.TypeDataProperty == DontCheckFilesOptionsAttribute.TypeData.FileName;

                viewModelSubSettings.Options = ConvertItemToViewModel(viewModelSubSettings, options);
                // The trailing empty row gets Index = options.Length, one past the stored values,
                // and is the only row wired to add new masks.
                viewModelSubSettings.Options.Add(GetEmptyRow(options, viewModelSubSettings));

                combinePropertyList.Add(viewModelSubSettings);
            }
            // Setting ItemsSource regenerates the containers asynchronously, so they cannot be
            // expanded yet.
            treeViewOptions.ItemsSource = combinePropertyList;

            // At ContextIdle the parent containers exist and every group is expanded; the cast
            // expects each container to be present.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                for (int countPropert = 0; countPropert < namePropertes.Length; countPropert++)
                {
                    var parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(countPropert);
                    parentItem.IsExpanded = true;
                }
            }));
        }

        /// <summary>
        /// Only parent nodes update the footer here, with the name and description of their
        /// property; selecting a row leaves the footer unchanged.
        /// </summary>
        private void TreeViewOptions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try 
            {
                object selectedItem = e.NewValue;
                ViewModelOptionsPageDontCheckFiles viewModel = selectedItem as ViewModelOptionsPageDontCheckFiles;

                if (viewModel != null)
                {
                    var propertyInfo = typeof(OptionsPageDontCheckFiles).GetProperty(namePropertes[viewModel.IndexProperty]);

                    ShowDescriptionProperty(propertyInfo);
                }
            } catch (Exception exeption) 
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Creates one row per string, giving each the whole array and its position; for example
        /// {"*.g.cs","*.tmp"} becomes rows with Index 0 and 1. An empty array gives an empty list.
        /// </summary>
        private List<ViewModelItemOptionsPageDontCheckFiles> ConvertItemToViewModel(ViewModelOptionsPageDontCheckFiles viewModel, string[] items)
        {
            List<ViewModelItemOptionsPageDontCheckFiles> infoItems = new List<ViewModelItemOptionsPageDontCheckFiles>();

            for(int count = 0; count< items.Length; count++)
            {
                // Each row's Index equals its position in the list, which RemoveOption and the
                // focus code rely on.
                ViewModelItemOptionsPageDontCheckFiles viewModelItem = new ViewModelItemOptionsPageDontCheckFiles(viewModel, items, count);
                viewModelItem.IsNewRow = false;
                infoItems.Add(viewModelItem);
            }
            return infoItems;
        }

        /// <summary>
        /// The footer shows the property name and its DescriptionAttribute text, or an empty body
        /// when the property has none.
        /// </summary>
        private void ShowDescriptionProperty(PropertyInfo propertyInfo)
        {
            headerDescription.Text = propertyInfo.Name;
            var attr = Helper.GetAttribute<DescriptionAttribute>(propertyInfo);
            if (attr != null)
            {
                bodyDescription.Text = attr.Description;
                return;
            }
            bodyDescription.Text = "";
        }

        /// <summary>
        /// Shows a Windows Forms folder dialog and, only on OK, puts the chosen path into the Value
        /// of the row that owns the button.
        /// </summary>
        private void Button_OpenExplorerFolder(object sender, RoutedEventArgs e)
        {
            try 
            {
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModel = GetViewModel(sender);
                    viewModel.Value = folderBrowserDialog.SelectedPath;
                }
            }
            catch(Exception exeption) 
            {
            	Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Marks the focus event handled and shows the group header with the box's current text in
        /// the footer.
        /// </summary>
        private void TextBoxItemMasks_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            { 
                TextBox textBox = sender as TextBox;
                ViewModelItemOptionsPageDontCheckFiles viewModel = GetViewModel(sender);

                SetFooterText(sender, e, viewModel.ParentViewModel.Header);
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// An emptied box is removed with focus moved to the following row; RemoveOption ignores
        /// the trailing empty row, so leaving it empty does nothing.
        /// </summary>
        private void TextBoxItemMasks_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null && IsClosePage == false)
                if (textBox.Text == String.Empty)
                {
                    RemoveOption(sender, true);
                }
        }

        /// <summary>
        /// Keeps the footer body in step with typing, except during the load window after opening.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            { 
                if (IsLoadPage == false)
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModel = GetViewModel(sender);

                    SetFooterText(sender, e, viewModel.ParentViewModel.Header);
                }
            }
            catch (Exception exeption) 
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Only the trailing empty row has OnAddNewItemMasks set, so delayed edits of existing rows
        /// add nothing; an empty value also adds nothing.
        /// </summary>
        private void TextBox_DelayTextChanged(object sender, TextChangedEventArgs e)
        {
            try 
            {
                ViewModelItemOptionsPageDontCheckFiles viewModel = GetViewModel(sender);

                if (viewModel.OnAddNewItemMasks != null && String.IsNullOrEmpty(viewModel.Value) == false)
                {
                    viewModel.OnAddNewItemMasks(sender, e);
                }
            }
            catch (Exception exeption)
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Turns the text typed into the empty row into a stored mask and rebuilds the group's rows
        /// with a new empty row after it.
        /// </summary>
        private void AddNewItemMasks(object sender, TextChangedEventArgs e)
        {
            try 
            {
                ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);
                ViewModelOptionsPageDontCheckFiles viewModelParent = viewModelItem.ParentViewModel;

                PropertyInfo propertyInfo = GetPropertyOptionsPage(viewModelParent.IndexProperty);
                // Every non-empty row value, the newly typed one included, becomes the new
                // property value; blank entries are left out here.
                propertyInfo.SetValue(_optionsPage, viewModelParent.Options.Where(o => String.IsNullOrEmpty(o.Value) == false).Select(o => o.Value).ToArray(), null);     //Обновляем свойства опции

                // Rows are rebuilt from the stored property value rather than from the old list,
                // so Index values are renumbered from 0.
                List<ViewModelItemOptionsPageDontCheckFiles> itemObjects = ConvertItemToViewModel(viewModelParent, (string[])propertyInfo.GetValue(_optionsPage, null)); //Получаем таблицу
                itemObjects.Add(GetEmptyRow((string[])(propertyInfo.GetValue(_optionsPage, null)), viewModelParent));       //Добавляем последнию строку
                viewModelParent.Options = itemObjects;
                viewModelItem.Value = string.Empty;

                TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelParent.IndexProperty);
                // Count - 2 is the last stored mask. Example: 3 stored masks plus one typed gives
                // 4 values and 5 rows, so index 3, the new mask, receives focus.
                TreeViewItem currentItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(itemObjects.Count - 2);

                // Focus is queued until ContextIdle; any exception while focusing is swallowed, so
                // a missing container just leaves focus where it was.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    try
                    {
                        currentItem.Focus();
                    }
                    catch (Exception exception)
                    {
                    }
                }));
            } catch (Exception exeption) 
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Footer header gets the given text and the body mirrors the text box content.
        /// </summary>
        private void SetFooter(string text, TextBox currentTextBox)
        {
            headerDescription.Text = text;
            bodyDescription.Text = currentTextBox.Text;
        }

        /// <summary>
        /// The delete button reuses the same removal path as an emptied box, moving focus to the
        /// following row.
        /// </summary>
        private void ButtonDeleteItemMasks_Click(object sender, RoutedEventArgs e)
        {
            RemoveOption(sender, true);
        }

        /// <summary>
        /// Removes a stored row, writes the remaining values to the page property and rebuilds the
        /// rows with a new empty row. Example: rows a, b, c and an empty row; removing b (Index 1)
        /// stores {a, c} and focuses index 1, which is now c. With isSetFocusedNextElement false,
        /// focus is left alone.
        /// </summary>
        private void RemoveOption(object sender, bool isSetFocusedNextElement)
        {
            try
            {
                ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);

                // The trailing empty row is never removed, so a group always keeps a place to type
                // a new mask.
                if (viewModelItem.IsNewRow == false) 
                {
                    ViewModelOptionsPageDontCheckFiles viewModelParent = viewModelItem.ParentViewModel;

                    //Удаление строки
                    viewModelItem.ParentViewModel.Options.RemoveAt(viewModelItem.Index);
                    // Drops the trailing empty row too, so the values written below are only the
                    // stored ones; removing the chosen row first keeps its Index valid, because it
                    // is always below the last position.
                    viewModelItem.ParentViewModel.Options.RemoveAt(viewModelItem.ParentViewModel.Options.Count-1);

                    //Обновляем свойства опции
                    PropertyInfo propertyInfo = GetPropertyOptionsPage(viewModelParent.IndexProperty);
                    // Unlike AddNewItemMasks, no blank filter is applied here, so the other rows'
                    // values are written as they stand.
                    propertyInfo.SetValue(_optionsPage, viewModelParent.Options.Select(o => o.Value).ToArray(), null);

                    //Показываем новую измененную коллекцию
                    List<ViewModelItemOptionsPageDontCheckFiles> itemObjects = ConvertItemToViewModel(viewModelParent, (string[])propertyInfo.GetValue(_optionsPage, null)); //Получаем таблицу
                    itemObjects.Add(GetEmptyRow((string[])(propertyInfo.GetValue(_optionsPage, null)), viewModelParent));       //Добавляем последнию строку
                    viewModelParent.Options = itemObjects;

                    if (isSetFocusedNextElement)
                    {
                        //Установка фокуса
                        TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelItem.ParentViewModel.IndexProperty);
                        // The old Index now points at the row that followed the removed one, or at
                        // the empty row when the last mask was removed.
                        TreeViewItem currentItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(viewModelItem.Index);

                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            try
                            {
                                currentItem.Focus();
                            }
                            catch (Exception exception)
                            {
                            }
                        }));
                    }
                }
            }
            catch (Exception exeption) 
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        //При попадании на первый столбец, элемента
        private void textBoxItemMasks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles navigation from a mask box: Tab jumps to the next group's parent node, and
            // Shift+Tab goes to the box's own parent node. Down and Enter move to the next row,
            // and Up moves to the previous row or to the parent node from the first row. Keys that
            // are marked handled here stop the default focus movement.
            try 
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && e.Key == Key.Tab)
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);

                    // In the last group, Tab is not handled here and continues to the other Tab
                    // handlers.
                    if (viewModelItem.ParentViewModel.IndexProperty < namePropertes.Length - 1)
                    {
                        var nextItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelItem.ParentViewModel.IndexProperty + 1);
                        nextItem.Focus();
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Down || e.Key == Key.Enter) 
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);

                    // Row moves are not marked handled; NextTextBox queues the focus change.
                    if (viewModelItem.Index < viewModelItem.ParentViewModel.Options.Count - 1)
                    {
                        NextTextBox(viewModelItem, true);
                    }
                    else if(viewModelItem.ParentViewModel.IndexProperty == 0)
                    {
                        // Index 1 is the second group's parent node, reached from the bottom row
                        // of the first group; from the bottom row of the last group nothing
                        // happens.
                        var nextItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(1);
                        nextItem.Focus();
                        e.Handled = true;
                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && e.Key == Key.Tab)
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);
                    var parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelItem.ParentViewModel.IndexProperty);
                    parentItem.Focus();

                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);

                    if (0 < viewModelItem.Index)
                    {
                        NextTextBox(viewModelItem, false);
                    }
                    else
                    {
                        var parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelItem.ParentViewModel.IndexProperty);
                        parentItem.Focus();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception exeption) 
            {
                Utility.ProcessInternalError(exeption);
            }
        }

        /// <summary>
        /// Tab is swallowed on the bubbling pass so it does not move focus past what the preview
        /// handler decided.
        /// </summary>
        private void textBoxItemMasks_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                e.Handled = true;

            // Key.Multiply is the numeric keypad asterisk; it is always appended at the end of the
            // text, wherever the caret was, and the caret is moved after it. The sender must be a
            // DelayTextBox.
            if (e.Key == Key.Multiply)
            {
                DelayTextBox delayTextBox = sender as DelayTextBox;

                delayTextBox.Text += "*";   //Ставим символ и переводим в конец, так как после предобработки он как-то некорректно ставит в конец
                delayTextBox.SelectionStart = delayTextBox.Text.Length;
                delayTextBox.SelectionLength = 0;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shift+Tab on a parent node other than the first moves to the previous group's parent
        /// node, so backward tabbing steps through the groups before leaving the tree.
        /// </summary>
        private void treeViewOptions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try 
            {
                // OriginalSource must be the TreeViewItem itself, so keys coming from a row's text
                // box are not handled here.
                if (e.OriginalSource is TreeViewItem && (Keyboard.Modifiers & ModifierKeys.Shift) != 0 && e.Key == Key.Tab)
                {
                    TreeViewItem viewModelItem = e.OriginalSource as TreeViewItem;
                    if (viewModelItem != null)
                    {
                        //При попадании на первый столбец, элемента
                        ViewModelOptionsPageDontCheckFiles viewModelParent = viewModelItem.Header as ViewModelOptionsPageDontCheckFiles;
                        // With ItemsSource in use, a container's Header is its data item, so only
                        // parent nodes match; on the first group Shift+Tab is left to the other
                        // handlers.
                        if (viewModelParent != null && 0 < viewModelParent.IndexProperty)
                        {
                            viewModelItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelParent.IndexProperty - 1);
                            viewModelItem.Focus();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Tab without Shift on a parent node other than the last jumps to the next group's parent
        /// node instead of entering its rows.
        /// </summary>
        private void treeViewOptions_KeyDown(object sender, KeyEventArgs e)
        {
            try
            { 
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && e.Key == Key.Tab)
                {
                    TreeViewItem viewModelItem = e.OriginalSource as TreeViewItem;
                    if (viewModelItem != null)
                    {
                        ViewModelOptionsPageDontCheckFiles viewModelParent = viewModelItem.Header as ViewModelOptionsPageDontCheckFiles;
                        if (viewModelParent != null && viewModelParent.IndexProperty < namePropertes.Length - 1)
                        {
                            viewModelItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelParent.IndexProperty + 1);
                            viewModelItem.Focus();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Moves focus to the neighbouring row, Index + 1 or Index - 1, in the same group; callers
        /// make sure that row exists.
        /// </summary>
        private void NextTextBox(ViewModelItemOptionsPageDontCheckFiles currentViewModelItem, bool isDown)
        {
            //Предотвращию дрожжание
            if (Monitor.TryEnter(lockKeyPool, 150))
            {
                // The lock is only entered if it can be taken within 150 ms; otherwise the key
                // press does not move focus.
                TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(currentViewModelItem.ParentViewModel.IndexProperty);
                TreeViewItem nextItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(currentViewModelItem.Index + (isDown ? 1 : -1));

                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    try
                    {
                        nextItem.Focus();
                    }
                    catch (Exception exception)
                    {
                    }

                    // The lock taken before queuing is released here, after the focus attempt,
                    // whether or not focusing threw.
                    Monitor.Exit(lockKeyPool);

                }));
            }
        }

        /// <summary>
        /// Stops routing of the event and then writes the footer; the sender is expected to be a
        /// TextBox.
        /// </summary>
        private void SetFooterText(object sender, RoutedEventArgs e, string text)
        {
            e.Handled = true;
            var textBox = sender as TextBox;
            SetFooter(text, textBox);
        }

        /// <summary>
        /// Walks up the logical Parent chain from the sender to the first Grid and returns its Tag
        /// as the row view model. The sender must sit inside such a Grid; if no Grid is found the
        /// walk throws, and a Tag of another type gives null. Callers report errors through their
        /// own catch blocks.
        /// </summary>
        private static ViewModelItemOptionsPageDontCheckFiles GetViewModel(object sender)
        {
            FrameworkElement currentObj = (FrameworkElement)sender;

            while (currentObj is Grid == false)
            {
                currentObj = (FrameworkElement)currentObj.Parent;
            }

            Grid child = (currentObj as Grid);
            var viewModel = child.Tag as ViewModelItemOptionsPageDontCheckFiles;
            return viewModel;
        }

        /// <summary>
        /// The empty row's Index is options.Length, so with 2 stored masks it sits at position 2,
        /// right after them.
        /// </summary>
        private ViewModelItemOptionsPageDontCheckFiles GetEmptyRow(string[] options, ViewModelOptionsPageDontCheckFiles viewModel)
        {
            // The empty row also receives the options array, like the stored rows built in
            // ConvertItemToViewModel.
            ViewModelItemOptionsPageDontCheckFiles emptyRow = new ViewModelItemOptionsPageDontCheckFiles(viewModel, options, options.Length);
            emptyRow.OnAddNewItemMasks += AddNewItemMasks;
            emptyRow.IsNewRow = true;
            return emptyRow;
        }

        /// <summary>
        /// Looks up the page property by its position in namePropertes; an index outside the array
        /// throws.
        /// </summary>
        private PropertyInfo GetPropertyOptionsPage(int indexProperty)
        {
            return typeof(OptionsPageDontCheckFiles).GetProperty(namePropertes[indexProperty]);
        }

        /// <summary>
        /// A click on an unfocused box focuses its row container first; IsMoveCursor is cleared so
        /// the forwarding in currentElemetn_GotFocus does not move the caret to the end.
        /// </summary>
        private void textBoxItemMasks_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Элемент сам должен сфокусироваться
            TextBox textBox = sender as TextBox;
            if (textBox != null && textBox.IsFocused == false)
            {
                ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(sender);
                TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(viewModelItem.ParentViewModel.IndexProperty);
                TreeViewItem currentItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(viewModelItem.Index);
                IsMoveCursor = false;
                currentItem.Focus();
            }
        }

        /// <summary>
        /// Binds the box's Text to the row's Value in code, updating on every keystroke. Validation
        /// is chosen by group type and told whether the row is the empty row. It also hooks the row
        /// container's GotFocus so that focus reaching the container is passed on to the box.
        /// </summary>
        private void textBoxItemMasks_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Binding binding = new Binding();
            ViewModelItemOptionsPageDontCheckFiles viewModelItem = GetViewModel(textBox);
            binding.Source = viewModelItem;
            binding.Path = new PropertyPath("Value");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // IsFileName comes from the group attribute set in ReloadLoadAllItemsToProperties:
            // file-name masks get one rule and paths the other.
            if (viewModelItem.IsFileName)
            {
                binding.ValidationRules.Add(new ValidiationFileNameMasks(viewModelItem.IsNewRow));
            }
            else
            {
                binding.ValidationRules.Add(new ValidiationPathMasks(viewModelItem.IsNewRow));
            }
            BindingOperations.SetBinding(textBox, TextBox.TextProperty, binding);
            var currentViewModel = GetViewModel(sender);
            TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(currentViewModel.ParentViewModel.IndexProperty);
            TreeViewItem currentItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(currentViewModel.Index);
            // Each load of a box adds this handler to its row container.
            currentItem.GotFocus += currentElemetn_GotFocus;
        }

        /// <summary>
        /// When a row container itself gets focus, finds the row's first TextBox through the header
        /// template and focuses it at ContextIdle.
        /// </summary>
        private void currentElemetn_GotFocus(object sender, RoutedEventArgs e)
        {
            try 
            {
                // Focus bubbling up from the text box has the TextBox as OriginalSource, so only
                // focus landing on the container is handled.
                TreeViewItem tvItem = e.OriginalSource as TreeViewItem;

                if (tvItem != null)
                {
                    // Parent nodes carry a group view model as Header and are skipped.
                    ViewModelItemOptionsPageDontCheckFiles vm = tvItem.Header as ViewModelItemOptionsPageDontCheckFiles;
                    if (vm != null)
                    {
                        TreeViewItem parentItem = (TreeViewItem)treeViewOptions.ItemContainerGenerator.ContainerFromIndex(vm.ParentViewModel.IndexProperty);
                        TreeViewItem currentItem = (TreeViewItem)parentItem.ItemContainerGenerator.ContainerFromIndex(vm.Index);
                        //Хидер ContentPresenter. Но он шаблонизирован.
                        ContentPresenter headerData = currentItem.Template.FindName("PART_Header", currentItem) as ContentPresenter;
                        // The template parts named here are Border and then Grid; the first child
                        // of the Grid must be a TextBox, otherwise the cast throws and the error
                        // is reported.
                        if (headerData != null)
                        {
                            // Border - устанавливается в соответсвий Template TreeViewItem
                            var borderHeader = (Border)VisualTreeHelper.GetChild(headerData, 0);

                            //Grid - это DataTemplate
                            var grid = (Grid)borderHeader.Child;
                            //первый TextBox
                            TextBox currentTextBox = grid.Children.Cast<TextBox>().First();

                            if (currentTextBox != null)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                                {
                                    currentTextBox.Focus();
                                    // After keyboard navigation the caret goes to the end of the
                                    // text; after a mouse click (IsMoveCursor false) it stays
                                    // where the click put it, and the flag is then restored.
                                    if (IsMoveCursor) currentTextBox.Select(currentTextBox.Text.Length, currentTextBox.Text.Length);   //Ставим курсор в конец
                                    IsMoveCursor = true;
                                }));
                            }
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }
    }
}
