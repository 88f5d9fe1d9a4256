using System.Windows.Controls;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// 按ID查找群并申请加入（界面见下一步）
    /// </summary>
    public class SeacherIdUC : UserControl
    {
    }

    /// <summary>
    /// 创建群（界面见下一步）
    /// </summary>
    public class CreatGroupUc : UserControl
    {
    }

    /// <summary>
    /// 群文件传输列表（界面见下一步）
    /// </summary>
    public class GroupFileTransferUC : UserControl
    {
    }
}

namespace GarbeVo.Cloud.UserControls.Group
{
    /// <summary>
    /// 群系统消息和加群申请（界面见下一步）
    /// </summary>
    public class GroupSysMessage : UserControl
    {
    }
}
