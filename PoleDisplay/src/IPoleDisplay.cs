namespace PoleDisplay
{
    /// <summary>
    /// 客显的抽象接口
    /// </summary>
    public interface IPoleDisplay
    {
        /// <summary>
        /// 展示
        /// </summary>
        /// <param name="pole_str">要显示的字符串</param>
        /// <param name="line">行数</param>
        void Display(string pole_str, int line = 1);
    }
}
