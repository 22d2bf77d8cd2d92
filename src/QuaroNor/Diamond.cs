using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// The player's diamonds: changes go to the device and, when signed in, to the server; and the
    /// price of continuing a round, which doubles with each continue until the round restarts.
    /// </summary>
    public static class Diamond
    {
        public const int BASE_PRICE_TO_CONTINUE = 20;

        public static int diamondNeedToContinue { get; set; }

        public static void init()
        {
            if (diamondNeedToContinue <= 0)
            {
                diamondNeedToContinue = BASE_PRICE_TO_CONTINUE;
            }
        }

        public static void updateUserDiamond(int delta)
        {
            User.main.diamonds = User.main.diamonds + delta;
            ParseClient.updateUserDiamond(delta);
        }

        public static void updateDiamondNeedContinue()
        {
            diamondNeedToContinue *= 2;
        }

        public static void resetDiamondNeedContinue()
        {
            diamondNeedToContinue = BASE_PRICE_TO_CONTINUE;
        }

        public static bool canContinueWithDiamond()
        {
            return User.main.diamonds >= diamondNeedToContinue;
        }

        /// <summary>
        /// Sources: play, ad, achievement, sharing, daily, login.
        /// </summary>
        public static void logEventCurrencyIncome(string source, long amount)
        {
            RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("earn_virtual_currency")
                .addStringValue("virtual_currency_name", "diamond")
                .addStringValue("source", source)
                .addLongValue("value", amount));
        }
    }
}
