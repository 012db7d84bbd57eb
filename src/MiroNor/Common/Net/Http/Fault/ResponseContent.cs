/*
 * Fault body shape for serialization: Error, Description, Message and StackTrace are written by
 * both the DataContract and Json.NET serializers, Description under the JSON name
 * error_description, while StatusCode and the inner exceptions are excluded from both.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MiroNor.Common.Net.Http.Fault
{
    [DataContract(Namespace = "")]
    public sealed class ResponseContent : IFaultInfo
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public HttpStatusCode StatusCode { get; internal set; }

        [DataMember]
        public string Error { get; set; }

        [DataMember]
        [JsonProperty("error_description")]
        public string Description { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        IEnumerable<Exception> IFaultInfo.InnerExceptions { get; }
    }
}
