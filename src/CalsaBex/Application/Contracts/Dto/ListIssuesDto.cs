/*
 * Describes the JSON shape for listing change folders: a response wrapping a list of folder
 * entries, each with a required name, an archived flag, and an optional creation time and file
 * count.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto
{
    public class OpenSpecChangeFolderDto
    {
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        [JsonPropertyName("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonPropertyName("isArchived")]
        public bool IsArchived { get; set; }

        [JsonPropertyName("fileCount")]
        public int? FileCount { get; set; }
    }

    public class OpenSpecChangesListResponseDto
    {
        [JsonPropertyName("folders")]
        public List<OpenSpecChangeFolderDto> Folders { get; set; } = new();
    }
}
