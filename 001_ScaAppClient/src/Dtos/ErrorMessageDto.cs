/*
 * Data carrier for a collection of error message strings.
 */
using System.Collections.Generic;

namespace ScaAppClient.Dtos
{
    public sealed class ErrorMessageDto
    {
        public ICollection<string> ErrorMessage { get; set; }
    }
}
