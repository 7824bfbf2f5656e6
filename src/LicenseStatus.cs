/*
 * Licence states read by the payment view component, where Expired and TrialExpired block
 * checkout.
 */
namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

public enum LicenseStatus
{
    Unregistered = 0,
    Registered = 1,
    Expired = 3,
    BadProof = 4,
    BadSerialNumber = 5,
    Development = 6,
    ContactToSupport = 7,
    TrialExpired = 8,
}
