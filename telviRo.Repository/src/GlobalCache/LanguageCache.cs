/*
 * Process-wide static holder for template language dictionaries, null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.DB;

namespace telviRo.Repository.GlobalCache;

public static class LanguageCache
{
    public static List<TemplateLanguageDictionaries> TemplateDictionary { get; set; }

}
