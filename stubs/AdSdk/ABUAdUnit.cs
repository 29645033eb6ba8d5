// Stand-in for the ad SDK (GroMore/ABU): the ad request; options that only steer the real SDK are taken and dropped.
using UnityEngine;

namespace FenvaDex.Union
{
    public sealed class ABUAdUnit
    {
        internal string CodeId;
        internal int AdCount = 1;

        public sealed class Builder
        {
            private readonly ABUAdUnit unit = new ABUAdUnit();

            public Builder() { }
            /// <summary>
            /// The ad type is ignored here; the unit keeps only its code ID and ad count.
            /// </summary>
            public Builder(int adType) { }

            public Builder SetCodeId(string codeId) { unit.CodeId = codeId; return this; }
            public Builder SetAdCount(int count) { unit.AdCount = count; return this; }
            public Builder SetRewardName(string name) => this;
            public Builder SetRewardAmount(int amount) => this;
            public Builder SetUserID(string userId) => this;
            public Builder SetGMGDTVideoOption(AndroidJavaObject option) => this;
            public Builder SetAdmobNativeAdOptions(AndroidJavaObject options) => this;
            public Builder SetTTVideoOption(AndroidJavaObject option) => this;
            public Builder SetExpressIfCan(bool express) => this;
            public Builder SetUseExpress2IfCanForGDT(bool express2) => this;
            public Builder SetExpressViewAcceptedSize(int width, int height) => this;
            public Builder SetImageAcceptedSize(int width, int height) => this;
            public ABUAdUnit Build() => unit;
        }
    }
}
