using System;

namespace ContentsManagementApp.Common
{
    /// <summary>
    /// 開発中未定義部分の呼び出しは本関数の呼び出しに置き換え。
    /// </summary>
    public class UndefineException : System.Exception
    {
    }
}
