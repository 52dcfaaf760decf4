using UnityEngine;
using System.Collections.Generic;

using Larva;
using Messages;

using DragonPop.Purchases;

namespace DragonPop {
  /// <summary>
  /// Gem store modal. Setup pairs each product from PurchasesController.GemsProducts with a
  /// serialized GemsButton by index. It fills that button's gem count, price, popular marker and
  /// tint, and makes a click call MakePurchase with the product sku. The balance in gemsLabel is
  /// read through GetPurchasesStateMessage at Setup and again whenever a PurchasesChangedMessage
  /// arrives.
  /// </summary>
  public class GemsView : ModalView {

    [System.Serializable]
    public class GemsButton {
      public UIWidget widget;
      public UIButton button;
      public UILabel gems;
      public UILabel price;
      public GameObject popular;
    }

    /// <summary>
    /// Applied to a popular product's button widget; other buttons keep their serialized color.
    /// </summary>
    private static Color popularColor = new Color(0.7529412f, 1f, 0.3254902f, 1f);

    // serialized
    public UIButton okButton;
    public UIButton closeButton;
    public UILabel gemsLabel;

    public List<GemsButton> gemsButtons = new List<GemsButton>();

    [Inject]
    public PurchasesController PurchasesController {
      get;
      set;
    }

    public override void Setup() {
      base.Setup();

      if (PurchasesController != null) {
        List<Product> products = PurchasesController.GemsProducts;
        // Only min(products, buttons) pairs are filled. Example: with 6 products and 4 buttons,
        // the first 4 products are shown and the other two are not offered.
        for (int i = 0, l = Mathf.Min(products.Count, gemsButtons.Count); i < l; i++) {
          Product product = products[i];
          // A product whose award is not a GemsAward is skipped, leaving its button unwired and
          // unchanged.
          GemsAward award = product.award as GemsAward;
          GemsButton gemsButton = gemsButtons[i];

          if (gemsButton != null && award != null) {
            if (gemsButton.button != null) {
              // product is declared inside the loop body, so each lambda captures its own product
              // rather than the last one.
              gemsButton.button.onClick.Add(new EventDelegate(() => {
                OnGemsClicked(product.sku);
              }));
            }

            if (gemsButton.gems != null) {
              gemsButton.gems.text = award.gems.ToString();
            }

            if (gemsButton.price != null) {
              gemsButton.price.text = product.price;
            }

            if (gemsButton.popular != null) {
              gemsButton.popular.SetActive(award.popular);
            }

            if (gemsButton.widget != null && award.popular) {
              gemsButton.widget.color = popularColor;
            }
          }
        }
      }

      if (okButton != null) {
        okButton.onClick.Add(new EventDelegate(OnOkClicked));
      }

      if (closeButton != null) {
        closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
      }

      RefreshGems();
    }

    // message handlers

    [Message]
    public void OnPurchasesChanged(PurchasesChangedMessage message) {
      RefreshGems();
    }

    // private

    private void RefreshGems() {
      if (gemsLabel != null) {
        GetPurchasesStateMessage message = new GetPurchasesStateMessage();
        // message.state is read right after SendMessage, so this relies on a handler filling it
        // during the call.
        SendMessage(message);

        gemsLabel.text = message.state.gems.ToString();
      }
    }

    private void OnGemsClicked(string sku) {
      if (PurchasesController != null) {
        PurchasesController.MakePurchase(sku);
      }
    }

    private void OnOkClicked() {
      result = ModalResult.Ok;

      Close();
    }

    private void OnCloseClicked() {
      result = ModalResult.Cancel;

      Close();
    }

  }

}
