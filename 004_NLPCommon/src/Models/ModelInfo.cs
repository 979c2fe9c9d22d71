/*
 * Settable description of a model: its name and language pair, optional model and corpus names,
 * comments, creation time, and optional token limits. The parameterless constructor leaves Name
 * and both languages null.
 */
using System;

namespace NLP.Common.Models;
public class ModelInfo
{
    public string Name { get; set; }

    public string SourceLanguage { get; set; }

    public string TargetLanguage { get; set; }

    public string? ModelName { get; set; }

    public string? CorpusName { get; set; }

    public string? Comments { get; set; }

    public DateTime CreatedOn { get; set; }

    public int? MaxTokens { get; set; }

    public int? MaxContexTokens { get; set; }

    public ModelInfo(string name, string sourceLanguage, string targetLanguage)
    {
        Name = name;
        SourceLanguage = sourceLanguage;
        TargetLanguage = targetLanguage;
    }

    public ModelInfo() { }

}
