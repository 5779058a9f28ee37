// Scene data of the shop (what the editor would have saved): the wallet module's regeneration tick,
// the shop's tab button and tab prefabs, the rows its scroller copies (header, separator, a grid of
// three shop items, expiration note, notices), the shop item with its price texts and image, the
// texts of the purchase confirmation and coin popups, and the popups' fade out.
using System;
using System.Collections.Generic;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        static partial void ShopData(GameObject core, GameObject canvas, List<Component> components)
        {
            // The wallet module: coins, cap, and the regeneration tick, the label of the text
            // scroller in the tick's box (the view's own scroller, made here if none was made yet).
            MonetizationView wallet = canvas.GetComponentInChildren<MonetizationView>(true);
            GameObject tick = Child(wallet.gameObject, "_tickInfoContainer");
            SceneData.Set(wallet, "_tickInfoContainer", tick);
            TextScroller textScroller = wallet.GetComponentInChildren<TextScroller>(true);
            if (textScroller == null)
            {
                textScroller = Child(wallet.gameObject, "_textScroller").AddComponent<TextScroller>();
                textScroller.ScrolledText = Child(textScroller.gameObject, "Text").AddComponent<Text>();
                SceneData.Set(wallet, "_textScroller", textScroller);
            }
            textScroller.transform.SetParent(tick.transform, false);
            ((RectTransform)textScroller.transform).sizeDelta = new Vector2(400f, 60f);
            SceneData.Set(wallet, "_tickInfoText", textScroller.ScrolledText.gameObject.AddComponent<LocalizedText>());

            // The shop: tab buttons in a toggle group, tab contents, and the prefabs they copy.
            ShopView shop = canvas.GetComponentInChildren<ShopView>(true);
            GameObject tabButtons = Child(shop.gameObject, "_tabsBtnContainer");
            tabButtons.AddComponent<ToggleGroup>();
            SceneData.Set(shop, "_tabsBtnContainer", tabButtons);

            GameObject tabButton = ShopPrefab(shop.gameObject, "TabButton", typeof(Toggle), typeof(Animator), typeof(TabButton));
            TabButton tabButtonScript = tabButton.GetComponent<TabButton>();
            tabButtonScript._buttonShowTab = tabButton.GetComponent<Toggle>();
            SceneData.Set(shop, "_prefabsTabsBtn", tabButtonScript);

            IntroducPriceItem introPrice = ShopPrefab(shop.gameObject, "IntroducPriceItem", typeof(IntroducPriceItem)).GetComponent<IntroducPriceItem>();

            GameObject item = ShopPrefab(shop.gameObject, "ShopItem", typeof(Button), typeof(Animator), typeof(ShopItem));
            ((RectTransform)item.transform).sizeDelta = new Vector2(300f, 400f);
            ShopItem itemScript = item.GetComponent<ShopItem>();
            RawImage image = Child(item, "_mainImage").AddComponent<RawImage>();
            image.texture = new Texture2D(4, 4) { name = "shop_item_placeholder" };
            SceneData.Set(itemScript, "_mainImages", new[] { image });
            SceneData.Set(itemScript, "_introducPricePrefab", introPrice);

            GameObject grid = ShopPrefab(shop.gameObject, "GridContainerShop", typeof(HorizontalLayoutGroup), typeof(GridContainerShop));
            ((RectTransform)grid.transform).sizeDelta = new Vector2(960f, 420f);
            SceneData.Set(grid.GetComponent<GridContainerShop>(), "_shopItem", itemScript);

            GameObject tab = ShopPrefab(shop.gameObject, "ControllerShopTab", typeof(ScrollRect), typeof(EventTrigger), typeof(EnhancedScroller), typeof(ControllerShopTab));
            ((RectTransform)tab.transform).sizeDelta = new Vector2(1000f, 1500f);
            SceneData.DefaultParts(tab.GetComponent<ScrollRect>());
            ControllerShopTab tabScript = tab.GetComponent<ControllerShopTab>();
            tabScript.headerShopPrefab = ShopRow(shop.gameObject, "HeaderShop", typeof(HeaderShop), 120f);
            tabScript.gridContainerPrefab = grid.GetComponent<GridContainerShop>();
            tabScript.expirationDatePrefab = ShopRow(shop.gameObject, "ExpirationDateShop", typeof(ExpirationDateShop), 100f);
            tabScript.appleCompliancePayementPrefab = ShopRow(shop.gameObject, "AppleCompliancePayementShop", typeof(AppleCompliancePayementShop), 100f);
            tabScript.allAvatarBroughtPrefab = ShopRow(shop.gameObject, "AllAvatarBroughtShop", typeof(AllAvatarBroughtShop), 200f);
            tabScript.seperatorRowShopPrefab = ShopRow(shop.gameObject, "SeparatorRowShop", typeof(SeparatorRowShop), 30f);
            SceneData.Set(shop, "_prefabsShopTabs", tabScript);

            // The purchase confirmation: title, then the item's name, amount or pass duration, its image, and the yes/no buttons.
            ShopPopupConfirmationBuy confirm = canvas.GetComponentInChildren<ShopPopupConfirmationBuy>(true);
            GameObject right = Child(confirm.gameObject, "_rightCont");
            GameObject description = Child(right, "_descriptionContainer");
            SceneData.Set(confirm, "_rightCont", right.transform);
            SceneData.Set(confirm, "_descriptionContainer", description.transform);
            foreach (string text in new[] { "_itemNameTxt", "_descriptionTxt", "_VIPPassDurationText" }) { SceneData.Set(confirm, text, Label(description, text)); }
            SceneData.Set(confirm, "_introducPricePrefab", introPrice);

            // The coin regeneration popup's timers and its buy button's label.
            CoinRegenPopup regen = canvas.GetComponentInChildren<CoinRegenPopup>(true);
            Button buy = Child(regen.gameObject, "_watchAVideoOrBuyCoins").AddComponent<Button>();
            Label(buy.gameObject, "Label");
            SceneData.Set(regen, "_watchAVideoOrBuyCoins", buy);
            SceneData.Set(regen, "_tickInfos", new List<LocalizedText> { Label(regen.gameObject, "_tickInfo") });
            SceneData.Set(regen, "_fullInInfos", new List<LocalizedText> { Label(regen.gameObject, "_fullInInfo") });

            // The loading popup and the popups that open the shop fade in and out, so that their hide
            // ends on a later frame, as with the editor's animations: the popup shown when one has
            // hidden is then put on the view stack after the hidden one has left it.
            IntroductoryPricePopup introPopup = canvas.GetComponentInChildren<IntroductoryPricePopup>(true);
            foreach (ControllerView view in new ControllerView[] { canvas.GetComponentInChildren<LoadingView>(true), regen, introPopup })
            {
                view.gameObject.AddComponent<CanvasGroup>();
                view.gameObject.AddComponent<Tweener>().tweens = new[] { FadeTween(ControllerView.AnimController.In, 0f, 1f), FadeTween(ControllerView.AnimController.Out, 1f, 0f) };
            }
            components.AddRange(new Component[] { tabButtonScript, introPrice, itemScript, grid.GetComponent<GridContainerShop>(), tabScript, tabScript.headerShopPrefab,
                tabScript.expirationDatePrefab, tabScript.appleCompliancePayementPrefab, tabScript.allAvatarBroughtPrefab, tabScript.seperatorRowShopPrefab });
        }

        /// <summary>A prefab (it does not run; its copies do) kept under the holder, outside any other prefab.</summary>
        private static GameObject ShopPrefab(GameObject holder, string name, params Type[] types)
        {
            GameObject go = Child(holder, name);
            EngineLoop.MarkAsPrefab(go);
            foreach (Type t in types) { go.AddComponent(t); }
            return go;
        }

        /// <summary>A row prefab of the shop's scroller, of the given height.</summary>
        private static EnhancedScrollerCellView ShopRow(GameObject holder, string name, Type type, float height)
        {
            GameObject go = ShopPrefab(holder, name, typeof(LayoutElement), type);
            ((RectTransform)go.transform).sizeDelta = new Vector2(960f, height);
            return (EnhancedScrollerCellView)go.GetComponent(type);
        }

        /// <summary>
        /// Every popup (the shop too) fades out as the editor's popups do, so that its hide ends on a
        /// later frame, after UIManager has taken it off the view stack: a popup shown from its hide's
        /// callback then goes on the stack above the one that left. A view's type is known once
        /// UIManager has registered it (after the scene's Awake), before its first show.
        /// </summary>
        private static void PopupsFadeOut(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (scene.name != "Main") { return; }
            foreach (ControllerView view in GameObject.Find("Canvas").GetComponentsInChildren<ControllerView>(true))
            {
                if (view.Type != ControllerView.ViewType.Popup || view.GetComponent<Tweener>() != null) { continue; }
                if (view.GetComponent<CanvasGroup>() == null) { view.gameObject.AddComponent<CanvasGroup>(); }
                view.gameObject.AddComponent<Tweener>().tweens = new[] { FadeTween(ControllerView.AnimController.Out, 1f, 0f) };
            }
        }

        private static Tweener.Tween FadeTween(ControllerView.AnimController when, float from, float to)
        {
            Tweener.Tween fade = new Tweener.Tween { animController = when, valueType = Tweener.TweenValueType.Alpha, time = 0.2f };
            fade.startValue.valueInfo = Tweener.ValueInfo.CustomValue;
            fade.startValue.Alpha = from;
            fade.endValue.valueInfo = Tweener.ValueInfo.CustomValue;
            fade.endValue.Alpha = to;
            return fade;
        }
    }
}
