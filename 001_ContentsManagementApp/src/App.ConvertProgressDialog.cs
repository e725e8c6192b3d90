using System.Linq;
using ContentsManagementApp.View;

namespace ContentsManagementApp
{
    // 並行変換進捗ダイアログの取得（ParallelConvertProgressDialog と一緒にビルドに入る）
    public partial class App
    {
        /// <summary>
        /// 表示中の並行変換進捗ダイアログ（無ければ null）
        /// </summary>
        public static ParallelConvertProgressDialog GetConvertProgressDialog()
        {
            return Current?.Windows.OfType<ParallelConvertProgressDialog>().FirstOrDefault();
        }
    }
}
