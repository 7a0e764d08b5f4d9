/*
 * Shared JSON parsing options that skip comments and accept trailing commas.
 */
using System.Text.Json;

namespace ConfigSync;

internal static class JsonConfig
{
    public static readonly JsonDocumentOptions ConfigDocumentOptions = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };
}
