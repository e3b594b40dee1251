/*
 * Request body for notifications: a locale code and the time of the last request.
 */
using System;

namespace BELBEVIO.ApiClient
{
    public class NotificationArgs
    {
        public string LocaleCode { get; set; }
        public DateTimeOffset LastRequest { get; set; }
    }
}
