/*
 * One ApiToken row: the issued token, the registration and customer it belongs to, and the random
 * part and sum mixed into it.
 */
using System;

namespace FrimsLib.safe
{
    class TokenObject
    {
        // ApiToken
        public string Id { get; set; }
        public string CustId { get; set; }
        public string RegisterId { get; set; }
        public string RegisterKey { get; set; }
        public string Token { get; set; }
        public string Random { get; set; }
        public string Sum { get; set; }
        public string PublishTime { get; set; }
    }
}
