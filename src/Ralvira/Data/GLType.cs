/*
 * Names the five general-ledger account kinds, from Asset to Expense.
 */
namespace Ralvira.Data
{
    public enum GLType
    {
        Asset,
        Liability,
        Equity,
        Income,
        Expense
    }
}
