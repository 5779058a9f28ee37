/*
 * Shop cell for the VIP expiration date: SetData casts the data to ExpirationDateData and copies
 * its already formatted date string into the text field.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class ExpirationDateShop : BaseObjectCoverflowScroll {

	public Text expirationDate;
	
	private ExpirationDateData _expirationDateData;
	
	public override void SetData(BaseScrollerObject data) {
		base.SetData(data);
		_expirationDateData = (ExpirationDateData) data;
		expirationDate.text = _expirationDateData.expirationDate;
	}
}
