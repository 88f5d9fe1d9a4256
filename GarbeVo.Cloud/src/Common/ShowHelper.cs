/*
 * Opens the application's WPF dialogs and windows; each window is owned by the main window and
 * takes its icon when one exists. ShowDialogUc creates a control from its type and constructor
 * arguments and hosts it in a BaseWindow. It keeps at most one open window per key in
 * windowManager and activates that window instead of opening another. The OK/Cancel, checkbox and
 * text-box helpers build a fresh window on every call and return its result. ShowGroupTalkUC
 * switches which group chat is visible inside the main view's group panel.
 */
using GarbeVo.Cloud.Controls;
using GarbeVo.Cloud.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GarbeVo.Cloud.Common
{
   public class ShowHelper
    {

        /// <summary>
        /// windowname,window cache
        /// </summary>
       public readonly static Dictionary<string, Window> windowManager = new Dictionary<string, Window>();
        /// <summary>
        /// 显示含有ok cancle 按钮的window
        /// </summary>
        /// <typeparam name="T">Control type</typeparam>
        /// <param name="title">title</param>
        /// <param name="constructors">Control Constructors args</param>
        public static void ShowDialogUc<T>(string title, object[] constructors = null, bool isDialog = true, bool showInTaskbar = false) where T : Control
        {
            Type type = typeof(T);
            Control Content = null;
            string windowKey;
            // The key is the control type's full name, extended by the second constructor argument
            // when that argument is a string, so one type can have several open windows. For
            // example, type Ns.ChatUC with { vm, "7" } gets key Ns.ChatUC7, while { vm } or { vm,
            // 7 } gives just Ns.ChatUC.
            if (constructors == null)
            {
                windowKey = type.FullName;
            }
            else
            {

                if (constructors.Length >=2 && constructors[1] is string)
                {
                    windowKey = type.FullName + constructors[1].ToString();
                }
                else
                {
                    windowKey = type.FullName;
                }
            }
            // A window already open under the same key is only brought to the front, and the
            // arguments of this call go unused.
            if (windowManager.ContainsKey(windowKey))
            {
                windowManager[windowKey].Activate();
            }
            else
            {
                if (constructors == null)
                {
                    Content = Activator.CreateInstance(type) as Control;
                }
                else
                {
                    Content = Activator.CreateInstance(type, constructors) as Control;
                }
                BaseWindow baseWindow = new BaseWindow();
                baseWindow.Owner = Application.Current.MainWindow;
                if(baseWindow.Owner !=null)  baseWindow.Icon = baseWindow.Owner.Icon;
                baseWindow.ShowInTaskbar = showInTaskbar; 
                baseWindow.Width = Content.Width;
                // The window matches the control's width and is 30 units taller than the control.
                baseWindow.Height = Content.Height + 30;
                baseWindow.CanMax = false;
                baseWindow.CanMin = false;
                baseWindow.Content = Content;
                baseWindow.IconVisible = Visibility.Collapsed;
                baseWindow.Title = title;
                // The key is added before the window is shown and removed on Closed, so a later
                // call with the same key opens a new window.
                windowManager.Add(windowKey, baseWindow);
                baseWindow.Closed += delegate (object sen, EventArgs cloE)
                {
                    windowManager.Remove(windowKey);
                };


                // A CustomViewModel's CloseEvent closes this window only when the sender equals
                // this control's own DataContext, so the event raised by other view models leaves
                // the window open.
                if (Content.DataContext is CustomViewModel)
                {
                    CustomViewModel viewModel = Content.DataContext as CustomViewModel;
                    viewModel.CloseEvent += delegate (object obj)
                    {//事件绑定
                        if (Content.DataContext.Equals(obj))
                        {
                            baseWindow.Close();
                        }
                    };
                }

                if (isDialog)
                {
                    // ShowDialog blocks until the window closes, so the WindowStyle assignment
                    // after it runs only then.
                    baseWindow.ShowDialog();
                    baseWindow.WindowStyle = WindowStyle.ToolWindow;
                }
                else
                {
                    baseWindow.Show();
                }
            }


        }

        public static void BorderAddChild<T>(Border parent, object[] constructors = null)
        {
        
        
        }

        /// <summary>
        /// 显示含有ok cancle 按钮的window
        /// </summary>
        /// <typeparam name="T">Control type</typeparam>
        /// <param name="title">title</param>
        /// <param name="constructors">Control Constructors args</param>
        public static CustomDialogResult ShowOkCancleUC<T>(string title, MsgBoxBtn okCancle, out Object data,bool isTip = false, object[] constructors = null, bool showInTaskbar = false) where T : Control
        {
            Type type = typeof(T);
            // A null constructors array makes Activator call the parameterless constructor.
            Control Content = Activator.CreateInstance(type, constructors) as Control;
            OkCanleWindow okCancleWindow = new OkCanleWindow();
            okCancleWindow.Owner = Application.Current.MainWindow;
            if(okCancleWindow.Owner != null) okCancleWindow.Icon = okCancleWindow.Owner.Icon;
            okCancleWindow.ShowInTaskbar = showInTaskbar;
            okCancleWindow.CanMin = false;
            // The window's ShowDialog supplies both the returned result and the data passed out.
            return okCancleWindow.ShowDialog(title, okCancle, Content, out data, isTip);
        }
        /// <summary>
        /// 显示含有ok cancle 按钮的消息框
        /// </summary>
        /// <param name="title">title</param>
        /// <param name="message">message</param>
        public static CustomDialogResult MessageBoxDialog(string title, string message, MsgBoxBtn okCancle = MsgBoxBtn.Ok, bool isTip = false, bool showInTaskbar = false)
        {
            OkCanleWindow okCancleWindow = new OkCanleWindow();
            okCancleWindow.Owner = Application.Current.MainWindow;
            if(okCancleWindow.Owner != null) okCancleWindow.Icon = okCancleWindow.Owner.Icon;
            okCancleWindow.ShowInTaskbar = showInTaskbar;
            okCancleWindow.CanMin = false;
            object data;
            return okCancleWindow.ShowDialog(title, okCancle, new UserControls.MessageUC { Message = message }, out data, isTip);
        }
        /// <summary>
        /// 显示含有ok cancle  和 cehckbox 的window
        /// </summary>
        public static CheckBoxDialogResult MessageBoxDialogWithCheckBox(string title, string message, string checkboxText, MsgBoxBtn okCancle, bool isTip = false, bool showInTaskbar = false)
        {
            OkCanleWindowWithCheckBox okCancleWindow = new OkCanleWindowWithCheckBox();
            okCancleWindow.Owner = Application.Current.MainWindow;
            if (okCancleWindow.Owner != null) okCancleWindow.Icon = okCancleWindow.Owner.Icon;
            okCancleWindow.ShowInTaskbar = showInTaskbar;
            okCancleWindow.CanMin = false;
            object data;
            return okCancleWindow.ShowDialog(title, checkboxText, okCancle, new UserControls.MessageUC { Message = message }, out data, isTip);
        }

        /// <summary>
        /// Passes str to the text box window's ShowDialog and returns the string that ShowDialog
        /// gives back.
        /// </summary>
        public static string ShowTextBox(string tipMessage, string title, string str)
        {
            var okCancleWindow = new TextBoxWindow(tipMessage, title);
            okCancleWindow.Owner = Application.Current.MainWindow;
            if(okCancleWindow.Owner != null) okCancleWindow.Icon = okCancleWindow.Owner.Icon;
            return okCancleWindow.ShowDialog(str);
        }

        /// <summary>
        /// 显示群聊天框
        /// </summary>
        /// <param name="groupID">群id</param>
        /// <param name="group">群信息</param>
        public static void ShowGroupTalkUC(string groupID, object group)
        {
            // Reaches the group panel through the named elements mainViewUC and bdMain and then
            // bdMain's child, so it needs a GroupMainUC loaded there.
            GroupMainUC groupMainUC = ((Application.Current.MainWindow.FindName("mainViewUC") as MainViewUC).FindName("bdMain") as Border).Child as GroupMainUC;
            int index = 0;
            Grid talkWindow = groupMainUC.FindName("talkWindow") as Grid;
            bool isExist = false;
            // Each chat panel carries its group id in Uid. Every panel is hidden, then the
            // matching one is shown, or a new TalkGroupUC is appended and shown. For example, with
            // panels "1" and "2", id "2" shows index 1, and id "3" adds and shows index 2.
            for (int i = 0; i < talkWindow.Children.Count; i++)
            {
                talkWindow.Children[i].Visibility = Visibility.Collapsed;
                if (talkWindow.Children[i].Uid == groupID)
                {
                    isExist = true;
                    index = i;
                }
            }
            if (!isExist)
            {
                var talkGroupWindow = new TalkGroupUC(group, groupID) {Uid = groupID};
                talkWindow.Children.Add(talkGroupWindow);
                index = talkWindow.Children.Count - 1;
            }
            talkWindow.Children[index].Visibility = Visibility.Visible;


        }
    }


}
