/*
 * Wraps the list of users that the Authenticate routes answer with.
 */
using System.Collections.Generic;

namespace DorraTra.Models.Authenticate
{
    public class ResponseContainer
    {
        public List<Response> Data { get; set; }
    }
}
