/*
 * One shared instance keeps a list of registrations, each pairing a message type, the registering
 * element's DataContext and a handler. Send runs, in registration order and before it returns,
 * each handler whose stored context is the same object as sender and whose type equals the
 * message's runtime type exactly, so a registration for a base type does not match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EvriNex.ViewModel
{
    public class Messenger
    {
        #region メンバ
        private static Messenger _instance = new Messenger();
        private class ActionInfo
        {
            public Type Type { get; set; }
            public INotifyPropertyChanged sender { get; set; }
            public Delegate action { get; set; }
        }
        #endregion

        // オブジェクト一覧
        private List<ActionInfo> list = new List<ActionInfo>();

        public static Messenger Default
        {
            get
            {
                return _instance;
            }
        }
        // 登録
        public void Register<TMessage>(FrameworkElement recipient, Action<TMessage> action)
        {
            // The DataContext is read once, here; if it changes later, the registration keeps the
            // old object, and a context that is not INotifyPropertyChanged is stored as null.
            list.Add(new ActionInfo
            {
                Type = typeof(TMessage),
                sender = recipient.DataContext as INotifyPropertyChanged,
                action = action
            });
        }
        // 送信
        public void Send<TMessage>(INotifyPropertyChanged sender, TMessage message)
        {
            var actionInfos = list.Where(o => o.sender == sender && o.Type == message.GetType());
            //---
            var actions = actionInfos.Select(o => o.action);
            //---
            for (int i = 0; i < actions.Count(); i++)
            {
                // DynamicInvoke calls the handler through reflection, so a handler whose parameter
                // type does not match the message would fail only at this point.
                actions.ElementAt(i).DynamicInvoke(message);
            }
        }
    }
}
