/*
 * Declares the three ShowBillboard values: Now, Delay and Distance.
 */
namespace LORDAVIO.Ads.Behaviours
{
	public enum ShowBillboard { Now, Delay, Distance }
}
