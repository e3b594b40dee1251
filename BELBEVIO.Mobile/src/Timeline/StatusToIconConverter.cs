/*
 * Turns a timeline status into the name of an icon resource for display bindings. Convert matches
 * the value's string form against fixed status texts, and several statuses share one icon. A value
 * that matches no case, including null, gives null. ConvertBack throws, so this converter only
 * supports bindings that never write back to the source.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Prism.Ioc;

namespace BELBEVIO.Timeline
{
    public class StatusToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives a null string, which matches no case, so the result stays null.
            var icon = value?.ToString();
            var returnValue = default(string);
			// String switch cases compare exactly and are case-sensitive, so "hold" or "Hold "
			// falls through to null.
			switch (icon)
			{
				case "Hold": 
                case "WebWait":
                case "NeedCxC":
				case "OsrOffer":
					returnValue = "acct_timeline_icon_alerts";
			        break;
				case "Active":
                case "InProgress":
                case "IR":
					returnValue = "acct_timeline_icon_aop_under_review";
			        break;
				case "PaymentRequired":
					returnValue = "acct_timeline_icon_payment_alerts";
			        break;
				case "Completed":
					returnValue = "acct_timeline_icon_order_complete";
			        break;
				case "AllDocumentCompleted": 
                case "PaymentCompleted":
					returnValue = "acct_timeline_icon_app_accepted";
			        break;
				case "Forgery": 
                case "Cancel":
					returnValue = "acct_timeline_icon_order_cancelled";
			        break;
				case "ForgeryReview": 
                case "ChallengeCompleted":
					returnValue = "acct_timeline_icon_inquiry_review";
			        break;
				case "ApplicationSubmitted":
					returnValue =  "acct_timeline_icon_app_submitted";
			        break;
				case "AccountCreated":
					returnValue =  "acct_timeline_icon_acct_created";
					break;
				case "PaymentRefund":
					returnValue = "acct_timeline_icon_order_refunded";
					break;
				case "ShowDocumentStatus": 
                case "VDR":
                case "NoOrderImported":
					returnValue = "acct_timeline_icon_waiting_or_awaiting";
			        break;
				case "Accepted":
					returnValue = "acct_timeline_icon_doc_accepted";
					break;
				// Some statuses are phrases with spaces, so the value's ToString must produce this
				// exact text. This one shares the waiting icon with ShowDocumentStatus.
				case "Received Documents Awaiting Verification":
					returnValue = "acct_timeline_icon_waiting_or_awaiting";
					break;
				case "Not Received":
					returnValue = "acct_timeline_icon_doc_not_received";
					break;
				case "Not Accepted":
					returnValue = "acct_timeline_icon_doc_not_accepted";
					break;
			}
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that writes back through this converter gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
