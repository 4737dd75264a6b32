/*
 * Pairs a list of template dictionary rows with the language indexes to print in; several target
 * languages can be listed.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 打印模板的语言字典
    /// </summary>
    [System.Serializable]
    public class TemplateLanguageDictionaryModel
    {
        public List<TemplateLanguageDictionaries> Dictionary { get; set; }

        /// <summary>
        /// 目标打印语言
        /// </summary>
        public List<int> Language { get; set; }
    }
}
