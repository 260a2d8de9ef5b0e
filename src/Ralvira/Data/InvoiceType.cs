/*
 * The document kind of an Invoice; the default is Invoice.
 */
namespace Ralvira.Data
{
    public enum InvoiceType
    {
        Invoice,
        CreditMemo,
        DebitMemo,
        Return,
        FinanceCharge
    }
}
