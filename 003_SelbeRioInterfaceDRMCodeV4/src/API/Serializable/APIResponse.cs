/*
 * Generic envelope for API replies: a status, a message and a typed Data payload read from JSON.
 */
using SelbeRio.Common.Logging;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{

    [MustUseEDULogger]
    public class APIResponse<T>
    {
        public APIStatus Status;
        public string Message;
        public T Data;
    }

}
