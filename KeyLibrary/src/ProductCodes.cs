/*
 * Maps products to the bit positions used in LicenseKey's products mask, and back. The static
 * constructor throws if any Products value lacks a code, which shows at first use as a
 * TypeInitializationException. A product may own several codes: GetCode returns the first, and
 * GetProduct accepts any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KeyLibrary
{
	static class ProductCodes
	{
		static Dictionary<Products, int> productToCode;
		static Dictionary<int, Products> codeToProduct;

		static ProductCodes()
		{
			Dictionary<Products, int[]> productInfo = new Dictionary<Products, int[]>()
			{
				{Products.SPV, new int[]{0} },
				{Products.SPA, new int[]{1} },
				{Products.SPP, new int[]{2} },
				{Products.STT, new int[]{3} },
				{Products.STP, new int[]{4} }, 
				{Products.SSC, new int[]{5, 7} }, 
				{Products.LEN, new int[]{6} },
				{Products.PAS, new int[]{8} },
				{Products.SPX, new int[]{9} },
				{Products.CCP, new int[]{10} },
				{Products.JAV, new int[]{11} },
				{Products.RPP, new int[]{12} },
				{Products.SX2, new int[]{14} },
				{Products.VUE, new int[]{15} },
				{Products.VMS, new int[]{16} },
				{Products.VP6, new int[]{17} },
				{Products.SDA, new int[]{18} },
				{Products.AP6, new int[]{19} },
			};

			foreach(var product in (Products[])Enum.GetValues(typeof(Products)))
			{
				if(productInfo.ContainsKey(product) == false || productInfo[product] == null || productInfo[product].Length == 0)
					throw new Exception("ProductCodes is not comprehensive");
			}

			productToCode = productInfo.ToDictionary(kvp => kvp.Key, kvp => kvp.Value[0]);

			// SSC's codes 5 and 7 both map back to SSC, while GetCode gives 5. A code claimed by
			// two products would make ToDictionary throw.
			codeToProduct = productInfo.SelectMany(kvp => kvp.Value.Select(code => Tuple.Create(code, kvp.Key))).ToDictionary(tup => tup.Item1, tup => tup.Item2);
		}

		public static int GetCode(Products product)
		{
			return productToCode[product];
		}

		public static Products? GetProduct(int code)
		{
			if(codeToProduct.ContainsKey(code))
				return codeToProduct[code];

			return null;
		}
	}
}
