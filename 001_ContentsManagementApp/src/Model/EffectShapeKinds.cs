namespace ContentsManagementApp.Model
{
    /// <summary>
    /// エフェクトの形状ID
    /// </summary>
    public static class EffectShapeKinds
    {
        /// <summary>
        /// 形状なし
        /// </summary>
        public const int NONE = 0;
    }
}
