// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace STT
{
    /// <summary>
    /// Each id is its field's own name through nameof; renaming a field changes the id it looks up.
    /// </summary>
    public static class SsTranslations
    {
        public static class Account
        {
            /// <summary>
            /// The enclosing class names are not part of the id, so equal field names in two
            /// classes share one id.
            /// </summary>
            public static class IdentityProtection
            {
                public static readonly SsText Bottom_Button = new SsText(nameof(Bottom_Button));
                public static readonly SsText Message6_Desc = new SsText(nameof(Message6_Desc));
                public static readonly SsText Message6_Title = new SsText(nameof(Message6_Title));
                public static readonly SsText PageDesc = new SsText(nameof(PageDesc));
                public static readonly SsText PageTitle = new SsText(nameof(PageTitle));
                public static readonly SsText Section0_Desc = new SsText(nameof(Section0_Desc));
                public static readonly SsText Section1_Desc = new SsText(nameof(Section1_Desc));
                public static readonly SsText Section1_Title = new SsText(nameof(Section1_Title));
                public static readonly SsText Section2_Desc = new SsText(nameof(Section2_Desc));
                public static readonly SsText Section2_Title = new SsText(nameof(Section2_Title));
                public static readonly SsText Section3_Desc = new SsText(nameof(Section3_Desc));
                public static readonly SsText Section3_Title = new SsText(nameof(Section3_Title));
                public static readonly SsText Section4_Desc = new SsText(nameof(Section4_Desc));
                public static readonly SsText Section4_Title = new SsText(nameof(Section4_Title));
                public static readonly SsText Section5_Desc = new SsText(nameof(Section5_Desc));
                public static readonly SsText Section5_Title = new SsText(nameof(Section5_Title));
                public static readonly SsText Section6_Desc = new SsText(nameof(Section6_Desc));
                public static readonly SsText Section6_Title = new SsText(nameof(Section6_Title));

                /// <summary>
                /// Ids here end in _Desc even for titles and buttons; keep the names as they are.
                /// </summary>
                public static class Manage
                {
                    public static readonly SsText ActiveButton_Desc = new SsText(nameof(ActiveButton_Desc));
                    public static readonly SsText ActiveMessage_Desc = new SsText(nameof(ActiveMessage_Desc));
                    public static readonly SsText ActiveTitle_Desc = new SsText(nameof(ActiveTitle_Desc));
                    public static readonly SsText NonActiveButton_Desc = new SsText(nameof(NonActiveButton_Desc));
                    public static readonly SsText NonActiveMessage_Desc = new SsText(nameof(NonActiveMessage_Desc));
                    public static readonly SsText NonActiveTitle_Desc = new SsText(nameof(NonActiveTitle_Desc));
                }
            }
        }

        /// <summary>
        /// A separate group from Account.IdentityProtection; no field name here is repeated there.
        /// </summary>
        public static class IdentityProtection
        {
            public static readonly SsText BlockFeatureMessage = new SsText(nameof(BlockFeatureMessage));
            public static readonly SsText Message1 = new SsText(nameof(Message1));
            public static readonly SsText Message2 = new SsText(nameof(Message2));
            public static readonly SsText Message3 = new SsText(nameof(Message3));
            public static readonly SsText Message4 = new SsText(nameof(Message4));
            public static readonly SsText Message5 = new SsText(nameof(Message5));
        }

        public static class InAppPurchase
        {
            public static readonly SsText Feature1_Desc = new SsText(nameof(Feature1_Desc));
            public static readonly SsText Feature2_Desc = new SsText(nameof(Feature2_Desc));
            public static readonly SsText Feature3_Desc = new SsText(nameof(Feature3_Desc));

            public static class Header
            {
                /// <summary>
                /// The double underscore is part of the id.
                /// </summary>
                public static readonly SsText LeftSubtext__Desc = new SsText(nameof(LeftSubtext__Desc));
                public static readonly SsText RightSubtext__Desc = new SsText(nameof(RightSubtext__Desc));
            }
        }

        public static class Universal
        {
            public static class Notifications
            {
                public static readonly SsText UpgradeNow = new SsText(nameof(UpgradeNow));
            }
        }
    }
}
