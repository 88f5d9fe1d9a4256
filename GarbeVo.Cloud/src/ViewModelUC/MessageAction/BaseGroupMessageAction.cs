/*
 * Base for handlers that are given one system message when constructed and act on it when
 * MessageAction is called; each subclass supplies that action.
 */
using GPClient.Message;

namespace GarbeVo.Cloud.ViewModelUC.MessageAction
{
    /// <summary>
    /// 系统消息处理的基类；ServerHelper.MessageRegister 按 "消息类型名+MessageAction" 查找子类，
    /// 没有子类的消息类型不处理
    /// </summary>
    public abstract class BaseGroupMessageAction
    {
        protected BaseGroupMessageAction(BaseMessage message)
        {
            Message = message;
        }

        protected BaseMessage Message { get; private set; }

        public abstract void MessageAction();
    }
}
