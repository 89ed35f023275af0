namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// 多言語テキスト。プラグインを読み込むプログラムが実装して渡す。
    /// </summary>
    public interface ILangMgr
    {
        /// <summary>keyに対応するテキストを返す</summary>
        string Get(string key);
    }
}
