/*
 * Lists how a Payment is deposited; CashReceipt is the only option.
 */
namespace Ralvira.Data
{
    public enum DepositOption
    {
        CashReceipt
    }
}
