/*
 * Models a product line on a payment: price, fractional discount, quantity and a derived cost,
 * plus flags that control how the product is shown and edited. The Quantity and Cost setters raise
 * PropertyChanged so bound views refresh. The constructor turns AutoProceed and money-input cost
 * entry on by default, and JsonIgnore keeps the computed helpers out of JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Garvifen.BusinessObjects.Client;
using Newtonsoft.Json;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Garvifen.BusinessObjects
{
	public class Product : IClientServiceConvertible, INotifyPropertyChanged
	{
		private decimal? _cost;
		private decimal? _price;
		private decimal? _discount;
		private int? _quantity;
		private bool _hideQuantity;

		public int ServiceId { get; set; }

		public string Name { get; set; }

		public bool NeedToRecalculateCost { get; set; }

		public Product()
		{
			AutoProceed = true;
			UseMoneyInputForCostEnter = true;
		}

		public int? Quantity
		{
			// An unset or null quantity reads as 1, so Cost never multiplies by a missing
			// quantity.
			get => _quantity ?? 1;
			set
			{
				_quantity = value;
				OnPropertyChanged(nameof(Quantity));
				// Cost depends on Quantity, so its change is announced too; the Price and Discount
				// setters raise nothing.
				OnPropertyChanged(nameof(Cost));
			}
		}

		public decimal? Discount
		{
			get => _discount ?? 0;
			set => _discount = value;
		}

		public decimal? Price
		{
			get => _price ?? 0;
			set => _price = value;
		}

		public decimal? Cost
		{
			// With NeedToRecalculateCost false a stored _cost wins; otherwise cost is Price × (1 −
			// Discount) × Quantity, for example 100 × (1 − 0.1) × 2 = 180. An unset price and
			// discount read as 0, so an empty product costs 0.
			get => NeedToRecalculateCost ? Price * (1 - Discount) * Quantity : _cost ?? Price * (1 - Discount) * Quantity;
			set
			{
				_cost = value;
				OnPropertyChanged(nameof(Cost));
			}
		}

		public string Properties { get; set; }

		public IList<Variable> Variables { get; set; }

		[JsonIgnore]
		public decimal? PayAmount => _price ?? Cost;

		[JsonIgnore]
		public string PropsStr => Properties;

		public string ProductId { get; set; }

		public bool AllowEditCost { get; set; }

		public bool AllowEditQuantity { get; set; }

		public bool ProhibitEditingOnMultipleServicesPage { get; set; }

		public bool SkipOrdersProducts { get; set; }

		public bool HideQuantity
		{
			get => _hideQuantity;
			set
			{
				if (_hideQuantity == value) return;
				_hideQuantity = value;
				OnPropertyChanged(nameof(HideQuantity));
			}
		}

		public bool HideCostLabel { get; set; }

		public bool ShowCostAsLabel { get; set; }

		public bool CostAsLabel => !AllowEditCost && ShowCostAsLabel;

		/// <summary>
		/// Returns the value of the first variable named amount_alert as a string, or null when
		/// Variables is null or has no such entry.
		/// </summary>
		public string AmountAlert => Variables?.FirstOrDefault(x => x.Name == "amount_alert")?.Value?.ToString();

		public bool ShowCommissionsGridOnMoneyInput { get; set; }

		public decimal? PayMin { get; set; }

		public decimal? PayMax { get; set; }

		public bool AutoProceed { get; set; }

		public bool UseMoneyInputForCostEnter { get; set; }

		[JsonIgnore]
		public Enums.KeyboardType KeyboardType => UseMoneyInputForCostEnter ? Enums.KeyboardType.AmountEnter : Enums.KeyboardType.Number;

		[JsonIgnore]
		public string PropsStrHidden => string.Empty;

		[XmlArrayItem("Commission")]
		public IList<Commission> CommissionsOverride { get; set; }
       
	    public long PayId { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
