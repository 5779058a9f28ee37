/*
 * Keeps a process-wide list of owned store products with counts. The list is loaded from
 * PlayerPrefs when the singleton is built and written back as JSON after each change. JsonUtility
 * serializes the list as the array field of the jsonRootStoreProductCount wrapper. Only entries
 * flagged houstonValidated are saved, so unflagged entries last only until restart. Consumables
 * stack their counts; other types keep a single entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class jsonRootStoreProductCount
{
	public StoreProductCount[] array;
}

[Serializable]
public class StoreProductCount
{
	public StoreProduct product;

	public uint count;

	public bool houstonValidated;
}

public sealed class UserInventory
{
	/// <summary>
	/// Built when the type is first used, which loads the saved inventory at that point.
	/// </summary>
	private static readonly UserInventory _instance = new UserInventory();

	private List<StoreProductCount> _ownedProduct;

	public static UserInventory Instance
	{
		get
		{
			return _instance;
		}
	}

	public List<StoreProductCount> OwnedProduct
	{
		get
		{
			return _ownedProduct;
		}
	}

	public UserInventory()
	{
		// A missing key returns the null default and gives an empty list, as does a wrapper that
		// parses to null or has a null array.
		string @string = PlayerPrefs.GetString("VALDEMEX_Player_Pref_Inventory_Key", null);
		if (@string != null)
		{
			jsonRootStoreProductCount jsonRootStoreProductCount = JsonUtility.FromJson<jsonRootStoreProductCount>(@string);
			if (jsonRootStoreProductCount != null && jsonRootStoreProductCount.array != null)
			{
				_ownedProduct = new List<StoreProductCount>(jsonRootStoreProductCount.array);
			}
			else
			{
				_ownedProduct = new List<StoreProductCount>();
			}
		}
		else
		{
			_ownedProduct = new List<StoreProductCount>();
		}
	}

	public void SaveInventory()
	{
		// Only validated entries are written; with entries A (validated) and B (not validated),
		// only A is saved.
		StoreProductCount[] array = _ownedProduct.FindAll((StoreProductCount x) => x.houstonValidated).ToArray();
		jsonRootStoreProductCount jsonRootStoreProductCount = new jsonRootStoreProductCount();
		jsonRootStoreProductCount.array = array;
		string value = JsonUtility.ToJson(jsonRootStoreProductCount);
		PlayerPrefs.SetString("VALDEMEX_Player_Pref_Inventory_Key", value);
		PlayerPrefs.Save();
	}

	public void AddProduct(uint count, StoreProduct product, bool isValidByHouston)
	{
		if (_ownedProduct == null)
		{
			Debug.Log("_ownedProduct == null");
			return;
		}
		if (product == null)
		{
			Debug.Log("product == null");
			return;
		}
		if (string.IsNullOrEmpty(product.type))
		{
			Debug.Log("product.type IsNullOrEmpty");
			return;
		}
		// For an existing consumable entry the count grows, so 3 plus 2 gives 5, and its
		// houstonValidated flag is left unchanged.
		if (product.type.Equals("consumable"))
		{
			StoreProductCount storeProductCount = _ownedProduct.Find((StoreProductCount x) => x.product.id.Equals(product.id));
			if (storeProductCount != null)
			{
				storeProductCount.count += count;
			}
			else
			{
				storeProductCount = new StoreProductCount();
				storeProductCount.count = count;
				storeProductCount.product = product;
				storeProductCount.houstonValidated = isValidByHouston;
				_ownedProduct.Add(storeProductCount);
			}
		}
		else
		{
			// For any non-consumable type, the count from the first add is kept and never
			// increased; a repeat add only overwrites the flag.
			StoreProductCount storeProductCount2 = _ownedProduct.Find((StoreProductCount x) => x.product.id.Equals(product.id));
			if (storeProductCount2 == null)
			{
				storeProductCount2 = new StoreProductCount();
				storeProductCount2.count = count;
				storeProductCount2.product = product;
				storeProductCount2.houstonValidated = isValidByHouston;
				_ownedProduct.Add(storeProductCount2);
			}
			else
			{
				Debug.Log("Item already owned.");
				storeProductCount2.houstonValidated = isValidByHouston;
			}
		}
		SaveInventory();
	}

	/// <summary>
	/// Returns false with no change when the product is not owned or count exceeds what is held.
	/// With 5 owned, removing 3 leaves 2, removing 5 deletes the entry, and removing 6 fails.
	/// </summary>
	public bool TryRemoveProduct(uint count, StoreProduct product)
	{
		if (_ownedProduct == null)
		{
			Debug.Log("_ownedProduct == null");
			return false;
		}
		if (product == null)
		{
			Debug.Log("product == null");
			return false;
		}
		StoreProductCount storeProductCount = _ownedProduct.Find((StoreProductCount x) => x.product.id.Equals(product.id));
		if (storeProductCount != null)
		{
			if (storeProductCount.count > count)
			{
				storeProductCount.count -= count;
				SaveInventory();
			}
			else if (storeProductCount.count == count)
			{
				_ownedProduct.Remove(storeProductCount);
				SaveInventory();
			}
			else
			{
				return false;
			}
			return true;
		}
		return false;
	}
}
