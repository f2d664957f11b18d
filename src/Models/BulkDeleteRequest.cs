/*
 * Declares a positional record holding one mutable list of Guid values.
 */
using System;
using System.Collections.Generic;

namespace MeldaLix.Api.Models
{
    public record BulkDeleteRequest(List<Guid> Ids);
}
