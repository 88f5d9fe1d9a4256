/*
 * Turns protocol enum values for group type, gender and error code into Chinese display text. Each
 * method is a switch over its enum. Group type and gender return an empty string for any value
 * without a case, while error codes without a case fall back to the enum member's name.
 */
using GPProtocol.Entity;
using GPProtocol;

namespace GarbeVo.Cloud.Common
{
    public static class EnumMapping
    {
        /// <summary>
        /// 群组枚举转中文说明
        /// </summary>
        /// <param name="type">枚举</param>
        /// <returns>中文说明</returns>
        public static string GroupTypeToStr(GroupType type)
        {
            // Stays empty for any GroupType value that has no case below.
            string result = "";
            switch (type)
            {
                case GroupType.Classmate:
                    result = "校友同学";
                    break;
                case GroupType.Fun:
                    result = "娱乐游戏";
                    break;
                case GroupType.Relative:
                    result = "亲人朋友";
                    break;
                case GroupType.Sport:
                    result = "兴趣爱好";
                    break;
                case GroupType.Amuse:
                    result = "生活休闲";
                    break;
                case GroupType.Work:
                    result = "工作同事";
                    break;
            }
            return result;
        }
        /// <summary>
        /// 性别枚举转字符
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public static string SexToStr(Gender gen)
        {
            // Stays empty for any Gender value that has no case below.
            string result = "";
            switch (gen)
            {
                case Gender.Female:
                    result = "女";
                    break;
                case Gender.Male:
                    result = "男";
                    break;
                case Gender.Secret:
                    result = "保密";
                    break;
            }
            return result;        
        }
        /// <summary>
        /// 错误码转字符
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static string ErrorCodeToStr(ErrorCode error)
        {
            string result = "";
            switch (error)
            {
                case ErrorCode.Request_Timeout:
                    result = "请求超时";
                    break;
                case ErrorCode.Not_Enough_Room:
                    result = "空间不足";
                    break;
                // A successful result gives an empty message, unlike unlisted codes, which return
                // their name.
                case ErrorCode.SUCCESS:
                    result = "";
                    break;
                case ErrorCode.PWD_ERROR_CODE:
                    result = "密码错误";
                    break;
                case ErrorCode.SESSION_ID_ERROR:
                    result = "会话Id错误";
                    break;
                case ErrorCode.USER_ID_NOT_FOUND:
                    result = "用户ID错误";
                    break;
                case ErrorCode.VERIFY_CODE_ERROR:
                    result = "验证码错误";
                    break;
                case ErrorCode.USERNAME_ERROR:
                    result = "用户名错误";
                    break;
                // ACTIVE_ERROR yields the same text as VERIFY_CODE_ERROR.
                case ErrorCode.ACTIVE_ERROR:
                    result = "验证码错误";
                    break;
                case ErrorCode.LOGIN_PWD_ERROR:
                    result = "登录密码错误";
                    break;
                case ErrorCode.LOGIN_VERIFY_ERROR:
                    result = "登录验证码错误";
                    break;
                case ErrorCode.USER_ID_NOT_FIND:
                    result = "账号不存在";
                    break;
                case ErrorCode.ACTIVE_CODE_NOT_FIND:
                    result = "激活码错误";
                    break;
                case ErrorCode.EMAIL_HAS_EXIST:
                    result = "该邮箱已被使用";
                    break;
                // OLD_PWD_ERROR yields the same text as PWD_ERROR_CODE.
                case ErrorCode.OLD_PWD_ERROR:
                    result = "密码错误";
                    break;
                // Enum.ToString gives the member name, or the number as text for a value that is
                // not a defined member.
                default:
                    result = error.ToString();
                    break;
            }
            return result;
        }
    }
}
