using System;
using System.Collections.Generic;

namespace GarbeVo.Cloud.Mvvm.Messaging
{
    /// <summary>
    /// 按令牌在VM之间传递消息
    /// </summary>
    public class Messenger
    {
        public static readonly Messenger Default = new Messenger();

        private readonly List<KeyValuePair<object, Delegate>> actions = new List<KeyValuePair<object, Delegate>>();

        /// <summary>
        /// 注册接收令牌为token、类型为T的消息
        /// </summary>
        public void Register<T>(object recipient, object token, Action<T> action)
        {
            lock (actions)
            {
                actions.Add(new KeyValuePair<object, Delegate>(token, action));
            }
        }

        /// <summary>
        /// 把消息发给以同一令牌注册的接收者
        /// </summary>
        public void Send<T>(T message, object token)
        {
            List<KeyValuePair<object, Delegate>> list;
            lock (actions)
            {
                list = new List<KeyValuePair<object, Delegate>>(actions);
            }
            foreach (var item in list)
            {
                if (Equals(item.Key, token) && item.Value is Action<T>)
                {
                    ((Action<T>)item.Value)(message);
                }
            }
        }
    }

    /// <summary>
    /// 带发送者和文本的消息
    /// </summary>
    public class NotificationMessage
    {
        public NotificationMessage(object sender, string notification)
        {
            Sender = sender;
            Notification = notification;
        }

        public object Sender { get; private set; }

        public string Notification { get; private set; }
    }
}
