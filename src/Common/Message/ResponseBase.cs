using Framework.Definitions;
using System.Collections.Generic;

namespace Common.Message
{
    /// <summary>The reply of an internal operation: it fails until the operation says otherwise.</summary>
    public class ResponseBase
    {
        public SuccessEnum Success { get; set; } = SuccessEnum.Fail;
        public List<string> Errors { get; set; } = new List<string>();
    }
}
