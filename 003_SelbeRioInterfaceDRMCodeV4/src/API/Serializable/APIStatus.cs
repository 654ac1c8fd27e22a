/*
 * API response status; JSON reading and writing go through APIStatusConverter.
 */
using Newtonsoft.Json;
using System;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{
    [JsonConverter(typeof(APIStatusConverter))]
    public enum APIStatus
    {

        OK = 0, ERROR = 1,


    }

}
