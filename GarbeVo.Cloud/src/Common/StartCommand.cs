/*
 * Exposes one static PathToUpload string that is shared across the whole application.
 */
namespace GarbeVo.Cloud.Common
{
    public class StartCommand : CustomViewModel
    {
        public static string PathToUpload;
    }
}
