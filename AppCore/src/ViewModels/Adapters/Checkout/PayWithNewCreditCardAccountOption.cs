/*
 * Payment option for a credit card account entered at checkout. The constructor builds the
 * description once, picking a card brand from the card's leading digits and digit count. Amount
 * reads and writes the account's own amount, so edits made through the option land on the account.
 */
using System.Linq;
using MibeRex.Entities;
using MvvmCross.Localization;
using AppCore.Extensions;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithNewCreditCardAccountOption : PaymentOptionBase
    {
        public PayWithNewCreditCardAccountOption(CreditCardAccount account, IMvxLanguageBinder language)
            : base(language)
        {
            Description = GetCardDescription(account.CardNumber);
            Account = account;
        }

        public override decimal Amount
        {
            get { return Account.Amount;}
            set
            {
                Account.Amount = value;
                RaisePropertyChanged(() => Amount);
                RaisePropertyChanged(() => Total);
            }
        }

        public CreditCardAccount Account { get; private set; }
        
        
        private static string GetCardDescription(string cardNumber)
        {
            // A null or blank number gives an empty description, and the localized format is never
            // read.
            if (string.IsNullOrWhiteSpace(cardNumber))
                return string.Empty;

            cardNumber = cardNumber.Trim();

            var format = Language.GetText("PaymentOptions_CreditCardFormat");
            // Brand detection uses only the digits. The tail passed to the format comes from the
            // trimmed input, so it can include spaces or dashes.
            var digits = new string(cardNumber.ToCharArray().Where(char.IsDigit).ToArray());
            var right4 = cardNumber.Right(4);
            var len = digits.Length;
            
            // With fewer than 12 digits no brand is looked up, which also keeps the Substring
            // calls below in range.
            if (len < 12)
                return string.Format(format, string.Empty, right4);
            
            var first2Digits = int.Parse(digits.Substring(0, 2));
            var first3Digits = int.Parse(digits.Substring(0, 3));
            var first4Digits = int.Parse(digits.Substring(0, 4));
            var cardType = string.Empty;
            
            // Checks run in order and the first match wins. For example, 16 digits starting with 4
            // give Visa, while a 16-digit number starting with 37 fails the Amex length test and
            // falls to the last branch because it begins with 3.
            if (digits[0] == '4' && (len == 16 || len == 13))
                cardType = Language.GetText("PaymentOptions_Visa");
            else if ((first2Digits == 34 || first2Digits == 37) && len == 15)
                cardType = Language.GetText("PaymentOptions_Amex");
            else if (len == 16 && ((first2Digits >= 51 && first2Digits <= 55) || (first4Digits >= 2221 && first4Digits <= 2720)))
                cardType = Language.GetText("PaymentOptions_Mastercard");
            else if (digits[0] == '6' && len == 16)
                cardType = Language.GetText("PaymentOptions_Discover");
            else if (first2Digits == 36)
                cardType = Language.GetText("PaymentOptions_DinersClub");
            else if (first2Digits == 38)
                cardType = Language.GetText("PaymentOptions_CarteBlanche");
            else if (first3Digits >= 300 & first3Digits <= 305)
                cardType = Language.GetText("PaymentOptions_AmericanDinersClub");
            else if (first4Digits == 2014 || first4Digits == 2149)
                cardType = Language.GetText("PaymentOptions_EnRoute");
            else if (digits[0] == '3' || first4Digits == 2131 || first4Digits == 1800)
                cardType = Language.GetText("PaymentOptions_JCB");

            // A space is added only when a brand was found, so an unknown brand passes an empty
            // string to the format.
            if (cardType != string.Empty)
                cardType += ' ';

            return string.Format(format, cardType, right4);
        }
    }
}
