/*
 * Spacer cell placed between rows of shop items and in place of items that are not first in their
 * row. SetData only passes the data to the base class.
 */
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix {
    public class SeparatorRowShop : BaseObjectCoverflowScroll {
        private SeperatorRowShopData _adsRemovedShopData;
        private LayoutElement _layoutElement;

        #region Unity Func

        private void Start() {
            _layoutElement = GetComponent<LayoutElement>();
        }

        #endregion

        #region Public Func

        public override void SetData(BaseScrollerObject data) {
            base.SetData(data);
        }

        #endregion
    }
}
