/*
 * Models a menu group button whose state comes from the child services added to it rather than
 * from its own data. Each derived property keeps a nullable backing field as a cache. A null field
 * means the value is computed from ChildItems on next read and then stored. Setters pin a value.
 * AddChildItem adds a child and clears every cache, so values are recomputed from the new set of
 * children.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.UI;
using System.Linq;

namespace Galdelin.Kiosk.Processing.ClientServices;

[DebuggerDisplay("{Id}: {Name}")]
public class ClientServiceButton : IClientService
{
	private readonly string _name;
	private bool? _isActive;
	private int? _groupPriority;
	private int? _mainPriority;
	private int? _newPriority;
	/// <summary>
	/// Save and Print are kept on the group only when every child has them; all other flags are
	/// kept when any child has them.
	/// </summary>
	private const Position HiddenFlags = Position.Save | Position.Print;
	private Position? _position;
	private int? _importance;
	private int? _paymentsCount;
	private bool? _isFreeCommission;
	private bool? _isNew;
	private HashSet<int>? _payMethods;

	public int Id { get; init; }

	/// <summary>
	/// Smallest positive child MinServId, ignoring zero and negatives; 0 when no child has a
	/// positive one.
	/// </summary>
	public int MinServId => ChildItems.Select(x => x.MinServId).Where(x => x > 0).DefaultIfEmpty(0).Min();

	public string Name
	{
		// Stores the raw name and localizes it on each read; DefaultName returns the unlocalized
		// text.
		get => NameLocalizer.Localize(_name, NameLanguageId);
		init => _name = value;
	}

	public string DefaultName => _name;

	public int? NameLanguageId { get; init; }

	public int? ParentButtonId { get; init; }
	public string? ImageUrl { get; init; }

	public string? TopImageUrl { get; set; }

	public string? TopImageDisabledUrl { get; set; }

	public string? IconForServiceInGroupUrl { get; set; }

	public string? IconForServiceInGroupDisabledUrl { get; set; }

	public string? EntryPage => null;

	public string? SearchKeys { get; init; }

	public int ServiceGroupId { get; init; }

	public bool IsButton => true;

	public bool IsActive
	{
		get
		{
			bool isActive = _isActive ?? ChildItems.Any(x => x.IsActive);
			_isActive = isActive;
			return isActive;
		}
		set => _isActive = value;
	}

	public int? GroupPriority
	{
		// Max over nullable ints gives null for no children, so the cache stays null and is
		// recomputed on every read.
		get => _groupPriority ?? (_groupPriority = ChildItems.Max(x => x.GroupPriority));
		set => _groupPriority = value;
	}

	public int? MainPriority
	{
		get => _mainPriority ?? (_mainPriority = ChildItems.Max(x => x.MainPriority));
		set => _mainPriority = value;
	}

	public int? NewPriority
	{
		get => _newPriority ?? (_newPriority = ChildItems.Select(x => x.NewPriority).DefaultIfEmpty().Max());
		set => _newPriority = value;
	}

	public Position Position
	{
		get
		{
			Position position = _position ?? GetPosition();
			_position = position;
			return position;
		}
		set => _position = value;
	}

	private Position GetPosition()
	{
		if (ChildItems.Count == 0)
			return Position.Normal;
		
		// Example: children Save and Save|Print give OR Save|Print and AND Save, so the result is
		// Save plus any non-hidden flags from the OR.
		Position anyChildFlags = ChildItems.Select(x => x.Position).Aggregate((a, b) => a | b);
		Position everyChildFlags = ChildItems.Select(x => x.Position).Aggregate((a, b) => a & b);
		
		return (anyChildFlags & ~HiddenFlags) | (everyChildFlags & HiddenFlags);
	}

	public int? Importance
	{
		get
		{
			if (_importance == null)
			{
				// Children with no importance count as 999, so children 5 and null give 5; no
				// children gives 999.
				int importance = 999;
				if (ChildItems.Any())
					importance = Math.Min(ChildItems.Min(x => x.Importance ?? 999), importance);
				this._importance = importance;
			}

			return _importance;
		}
		set => _importance = value;
	}

	public int PaymentsCount
	{
		get
		{
			// Sums child counts; no children gives 0.
			int count = _paymentsCount ?? ChildItems.Select(x => x.PaymentsCount).DefaultIfEmpty().Sum();
			_paymentsCount = count;
			return count;
		}
		set => this._paymentsCount = value;
	}

	public bool IsFreeCommission
	{
		get
		{
			bool isFree = _isFreeCommission ?? this.ChildItems.Any(x => x.IsFreeCommission);
			this._isFreeCommission = isFree;
			return isFree;
		}
		set => _isFreeCommission = value;
	}

	public bool IsNew
	{
		get
		{
			_isNew ??= ChildItems.Any(x => x.IsNew);
			return _isNew.Value;
		}
		set => _isNew = value;
	}


	public HashSet<int> PayMethods
	{
		get
		{
			if (_payMethods == null)
				_payMethods = ChildItems.SelectMany(x => x.PayMethods).ToHashSet();
			return _payMethods;
		}
		set => this._payMethods = value;
	}

	public bool? InTechnicalBrake { get; set; }

	public void AddChildItem(IClientService service)
	{
		// Adding through ChildItems directly skips this reset and leaves stale cached values.
		ChildItems.Add(service);
		_isActive = null;
		_groupPriority = null;
		_mainPriority = null;
		_newPriority = null;
		_position = null;
		_importance = null;
		_paymentsCount = null;
		_isFreeCommission = null;
		_isNew = null;
		_payMethods = null;
	}

	public List<IClientService> ChildItems { get; } = new();

	public List<ServiceGroup> Groups { get; set; } = new();

	public List<Button> Buttons { get; set; } = new();

	public List<Service> Services { get; set; } = new();

	public ClientServiceButton()
	{
	}
}
