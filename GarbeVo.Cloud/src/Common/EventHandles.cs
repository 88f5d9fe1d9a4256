namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// VM请求关闭所在窗口
    /// </summary>
    public delegate void CloseEventHandle(object sender);

    /// <summary>
    /// VM数据获取完成
    /// </summary>
    public delegate void GetDataFinishEventHandle(object vm);

    /// <summary>
    /// 收到群消息
    /// </summary>
    public delegate void SystemMessageEventHandle(GPClient.Message.BaseGroupUserMessage message);

    /// <summary>
    /// 网盘当前文件夹已显示
    /// </summary>
    public delegate void MyCloudDiskLoadedHandle();

    /// <summary>
    /// 对话框按钮
    /// </summary>
    public enum MsgBoxBtn
    {
        Ok,
        OkCancel
    }

    /// <summary>
    /// 对话框结果
    /// </summary>
    public enum CustomDialogResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// 带复选框的对话框结果
    /// </summary>
    public enum CheckBoxDialogResult
    {
        None,
        OK,
        OKWithChecked,
        Cancel
    }

    /// <summary>
    /// 后台工作项
    /// </summary>
    public interface IWork
    {
        void DoWork();
    }
}
