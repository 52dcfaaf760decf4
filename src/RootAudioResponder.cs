/*
 * Plays a tiered sound for gem purchases and nothing for other awards.
 */
using UnityEngine;
using Messages;
using DragonPop.Purchases;

namespace DragonPop {
public class RootAudioResponder : AudioResponder {
  #region Audio Names
  private static readonly string buyGemsPrefixSound    = "buy_gems_tier";

  #endregion

  #region Messages

  [Message]
  public void OnMadePurchase(MadePurchaseMessage message) {
    var award = message.transaction.product.award as GemsAward;

    if (award != null) {
      // The tier is appended to the prefix, so tier 2 plays buy_gems_tier2.
      var sound = buyGemsPrefixSound + award.tier.ToString();
      PlaySound(sound);
    }
  }

  #endregion
}

}
