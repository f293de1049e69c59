/*
 * Carries a message posted to a session, with optional images, path references, a scheduled time
 * and a reset offset. Mode is Resolve unless set otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Sessions;

public class PostMessageRequest
{
    /// <summary>
    /// AllowEmptyStrings lets empty content pass validation, while null content still fails it.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    public string Content { get; set; } = string.Empty;
    public List<SessionMessageImageRefDto>? ImageRefs { get; set; }
    public List<PathReferenceDto>? PathReferences { get; set; }
    public MessageMode Mode { get; set; } = MessageMode.Resolve;
    public DateTime? ScheduledAtUtc { get; set; }
    public int? SessionResetOffsetMinutes { get; set; }
}
