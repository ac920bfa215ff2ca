/*
 * Defines the serializable records the kiosk network exchanges: a kiosk's settings, button types,
 * queued remote commands, installed devices, kiosk groups with their kiosk and user links,
 * importance levels, lock entries and traffic counts. Each class is a DataContract whose data
 * travels through its DataMember fields or auto-properties. The hand-written properties only read
 * and write those fields, so the classes carry almost no logic. The exceptions are comparison and
 * equality, which go by numeric IDs except where KioskButtonType orders by name, and the parsing
 * of command arguments in KioskCommand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Kiosk;

/// <summary>
/// The serializer reads the private fields, not the wrapping properties, so the contract member
/// names are the field names: renaming a field changes the wire format, while renaming a property
/// does not. SecurityModeId at the end of the class has no DataMember, so under this DataContract
/// it is never serialized and always arrives as null.
/// </summary>
[DataContract(Name = "Kiosk", Namespace = "")]
public class Kiosk: IComparable
{
    /// <summary>
    /// kioskId has no EmitDefaultValue=false, so it is written even when 0. It is the only value
    /// that Equals, CompareTo and ToString look at.
    /// </summary>
    [DataMember]
    private int kioskId;

    /// <summary>
    /// Members marked EmitDefaultValue=false are left out of the output when they hold their type's
    /// default (0, false or null). The receiver then sees that same default, so an omitted
    /// pingFrequency and a pingFrequency of 0 read back alike.
    /// </summary>
    [DataMember(EmitDefaultValue=false)]
    private int pingFrequency;

    [DataMember(EmitDefaultValue=false)]
    private string servicePassword;

    [DataMember(EmitDefaultValue=false)]
    private string checkKioskAddr;

    [DataMember(EmitDefaultValue=false)]
    private string checkHeader;

    [DataMember(EmitDefaultValue=false)]
    private string checkFooter;

    [DataMember(EmitDefaultValue=false)]
    private string agreementText;

    /// <summary>
    /// Name is always emitted, as nil when it is null.
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// The exact and approximate coordinates are separate nullable pairs, and each one is dropped
    /// from the output when it is null.
    /// </summary>
    [DataMember(EmitDefaultValue=false)]
    public double? Latitude { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public double? Longitude { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public double? ApproxLatitude { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public double? ApproxLongitude { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public DateTime? WorkTimeFrom { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public DateTime? WorkTimeTo { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public int? InWarehouse { get; set; }

    [DataMember(EmitDefaultValue=false)]
    public int? DenomProfileId { get; set; }

	[DataMember(EmitDefaultValue=false)]
	private bool workWithOutCassette;

	[DataMember(EmitDefaultValue=false)]
	private int kioskStyle;

	[DataMember(EmitDefaultValue=false)]
	private bool alwaysDisableExplorerButton;

	[DataMember(EmitDefaultValue=false)]
	private string dealerName;

	[DataMember(EmitDefaultValue=false)]
	private string okpoCode;

	/// <summary>
	/// Being nullable, eMoneyServiceId is omitted only when null; a value of 0 is still written.
	/// </summary>
	[DataMember(EmitDefaultValue=false)]
	private int? eMoneyServiceId;

	[DataMember(EmitDefaultValue=false)]
	private bool allowEncashWithOutPrinter;

	[DataMember(EmitDefaultValue=false)]
	private int restartFrequency;

	[DataMember(EmitDefaultValue=false)]
	private string webUrlAddress;

	[DataMember(EmitDefaultValue=false)]
	private string allowedDomain;

	/// <summary>
	/// Left empty, so every field starts at its default. DataContractSerializer creates instances
	/// without running a constructor, so any initialization added here would not reach deserialized
	/// kiosks.
	/// </summary>
	public Kiosk()
	{
	}

	/// <summary>
	/// Sets only these nine settings. Other fields, such as dealerName, restartFrequency,
	/// workWithOutCassette, agreementText or the nullable coordinates, keep their defaults until
	/// they are set through their properties.
	/// </summary>
	public Kiosk(int kioskId, int pingFrequency, string servicePassword, string checkKioskAddr, string checkHeader, string checkFooter, int kioskStyle, string webUrlAddress, string allowedDomain)
	{
		this.kioskId = kioskId;
		this.pingFrequency = pingFrequency;
		this.servicePassword = servicePassword;
		this.checkKioskAddr = checkKioskAddr;
		this.checkHeader = checkHeader;
		this.checkFooter = checkFooter;
		this.kioskStyle = kioskStyle;
		this.webUrlAddress = webUrlAddress;
		this.allowedDomain = allowedDomain;
	}

	/// <summary>
	/// Runs the nine-argument constructor first and then adds agreementText, so both constructors
	/// leave the remaining fields in the same default state.
	/// </summary>
	public Kiosk(int kioskId, int pingFrequency, string servicePassword, string checkKioskAddr, string checkHeader, string checkFooter, string agreementText, int kioskStyle, string webUrlAddress, string allowedDomain)
		: this(kioskId, pingFrequency, servicePassword, checkKioskAddr, checkHeader, checkFooter, kioskStyle, webUrlAddress, allowedDomain)
	{
		this.agreementText = agreementText;
	}

	/// <summary>
	/// Returns only the numeric ID, for example "42" for kioskId 42; the kiosk's Name never
	/// appears.
	/// </summary>
	public override string ToString()
	{
		return this.kioskId.ToString();
	}

	/// <summary>
	/// Orders kiosks by kioskId alone. Any argument that is not a Kiosk throws ArgumentException,
	/// and that includes null, because the is test fails for null.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj is Kiosk)
		{
			Kiosk other = obj as Kiosk;
			return this.kioskId.CompareTo(other.kioskId);
		}
		throw new ArgumentException("Object is not a Kiosk");
	}

	public override int GetHashCode()
	{
		return this.kioskId.GetHashCode();
	}

	/// <summary>
	/// Two kiosks count as equal whenever their kioskId values match, however different their names
	/// or settings are. Null or an object of another type gives false.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		Kiosk pobj = obj as Kiosk;
		if (pobj == null)
		{
			return false;
		}
		return this.kioskId == pobj.kioskId;
	}

	/// <summary>
	/// Several property names differ from their fields, for example KioskID for kioskId and
	/// CheckKioskAddress for checkKioskAddr; serialized names always follow the fields.
	/// </summary>
	public int KioskID
	{
		get
		{
			return kioskId;
		}
		set
		{
			kioskId = value;
		}
	}

	public int PingFrequency
	{
		get
		{
			return pingFrequency;
		}
		set
		{
			pingFrequency = value;
		}
	}

	public string ServicePassword
	{
		get
		{
			return servicePassword;
		}
		set
		{
			servicePassword = value;
		}
	}

	public string CheckKioskAddress
	{
		get
		{
			return checkKioskAddr;
		}
		set
		{
			checkKioskAddr = value;
		}
	}

	public string CheckHeader
	{
		get
		{
			return checkHeader;
		}
		set
		{
			checkHeader = value;
		}
	}

	public string CheckFooter
	{
		get
		{
			return checkFooter;
		}
		set
		{
			checkFooter = value;
		}
	}

	public string AgreementText
	{
		get
		{
			return agreementText;
		}
		set
		{
			agreementText = value;
		}
	}

	public bool WorkWithOutCassette
	{
		get
		{
			return workWithOutCassette;
		}
		set
		{
			workWithOutCassette = value;
		}
	}

	public int KioskStyle
	{
		get
		{
			return kioskStyle;
		}
		set
		{
			kioskStyle = value;
		}
	}

	public bool AlwaysDisableExplorerButton
	{
		get
		{
			return alwaysDisableExplorerButton;
		}
		set
		{
			alwaysDisableExplorerButton = value;
		}
	}

	public string DealerName
	{
		get
		{
			return dealerName;
		}
		set
		{
			dealerName = value;
		}
	}

	public string OkpoCode
	{
		get
		{
			return okpoCode;
		}
		set
		{
			okpoCode = value;
		}
	}

	public int? EMoneyServiceId
	{
		get
		{
			return eMoneyServiceId;
		}
		set
		{
			eMoneyServiceId = value;
		}
	}

	public bool AllowEncashWithOutPrinter
	{
		get
		{
			return allowEncashWithOutPrinter;
		}
		set
		{
			allowEncashWithOutPrinter = value;
		}
	}

	public int RestartFrequency
	{
		get
		{
			return restartFrequency;
		}
		set
		{
			restartFrequency = value;
		}
	}

	public string WebUrlAddress
	{
		get
		{
			return webUrlAddress;
		}
		set
		{
			webUrlAddress = value;
		}
	}

	public string AllowedDomain
	{
		get
		{
			return allowedDomain;
		}
		set
		{
			allowedDomain = value;
		}
	}
    /// <summary>ID профиля безопасности киоска</summary>
    public int? SecurityModeId { get; set; }
}
/// <summary>
/// Equality and the hash go by type_id, but CompareTo orders by type_name, so sorting arranges
/// button types by name while Equals matches them by ID.
/// </summary>
[DataContract(Name = "KioskButtonType", Namespace = "")]
public class KioskButtonType: IComparable
{
    [DataMember]
    private int type_id;

    [DataMember(EmitDefaultValue=false)]
    private string type_name;

	public KioskButtonType()
	{
	}

	public KioskButtonType(int type_id, string type_name)
	{
		this.type_id = type_id;
		this.type_name = type_name;
	}

	/// <summary>
	/// Returns the type name, which is null on an instance built with the empty constructor.
	/// </summary>
	public override string ToString()
	{
		return Type_name;
	}

	/// <summary>
	/// Uses string.Compare, which is culture-sensitive, so the sort order of names can depend on
	/// the current culture.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj is KioskButtonType)
		{
			KioskButtonType other = obj as KioskButtonType;
			return string.Compare(this.type_name, other.type_name);
		}
		throw new ArgumentException("Object is not a Service");
	}

	public override int GetHashCode()
	{
		return this.type_id.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		KioskButtonType pobj = obj as KioskButtonType;
		if (pobj == null)
		{
			return false;
		}
		return this.type_id == pobj.type_id;
	}

	public int Type_id
	{
		get
		{
			return type_id;
		}
		set
		{
			type_id = value;
		}
	}

	public string Type_name
	{
		get
		{
			return type_name;
		}
		set
		{
			type_name = value;
		}
	}
}
/// <summary>
/// Holds one remote command addressed to one kiosk. The constructors set only the IDs,
/// creationTime, executionTime and, optionally, the argument string. receivedTime, executedTime,
/// executeSuccess, errorMessage and extendedData stay null until they are assigned.
/// </summary>
[DataContract(Name = "KioskCommand", Namespace = "")]
public class KioskCommand
{
    [DataMember]
    private int kioskCommandId;

    [DataMember]
    private int kioskId;

    [DataMember]
    private int commandId;

    /// <summary>
    /// creationTime and executionTime are not nullable, so with EmitDefaultValue=false a
    /// DateTime.MinValue is left out and reads back as DateTime.MinValue.
    /// </summary>
    [DataMember(EmitDefaultValue=false)]
    private DateTime creationTime;

    [DataMember(EmitDefaultValue=false)]
    private DateTime executionTime;

    [DataMember(EmitDefaultValue=false)]
    private DateTime? receivedTime;

    [DataMember(EmitDefaultValue=false)]
    private DateTime? executedTime;

    [DataMember(EmitDefaultValue=false)]
    private bool? executeSuccess;

    /// <summary>
    /// Holds the raw argument string in the "name=value;name=value" form that ParsedRawArgs splits.
    /// Its contract name is _args, even though the property is called RawArgs.
    /// </summary>
    [DataMember(EmitDefaultValue=false)]
    private string _args;

    /// <summary>
    /// UserId is an auto-property serialized directly and is omitted when it is 0.
    /// </summary>
    [DataMember(EmitDefaultValue=false)]
    public decimal UserId { get; set; }

    [DataMember(EmitDefaultValue=false)]
    private string errorMessage;

    /// <summary>
    /// extendedData has no EmitDefaultValue setting, so it is always written, as nil when it is
    /// null.
    /// </summary>
    [DataMember]
    private string extendedData;

	/// <summary>
	/// Ctor.
	/// </summary>
	public KioskCommand()
	{
	}

	/// <summary>
	/// Chains to the empty constructor, which sets nothing, so _args stays null here and
	/// ParsedRawArgs throws until RawArgs is assigned.
	/// </summary>
	public KioskCommand(int kioskCommandId, int kioskId, int commandId, DateTime creationTime, DateTime executionTime) : this()
	{
		this.kioskCommandId = kioskCommandId;
		this.commandId = commandId;
		this.kioskId = kioskId;
		this.creationTime = creationTime;
		this.executionTime = executionTime;
	}

	public KioskCommand(int kioskCommandId, int kioskId, int commandId, DateTime creationTime, DateTime executionTime, string args) : this(kioskCommandId, kioskId, commandId, creationTime, executionTime)
	{
		_args = args;
	}

	public int KioskCommandID
	{
		get
		{
			return kioskCommandId;
		}
		set
		{
			kioskCommandId = value;
		}
	}

	public int KioskID
	{
		get
		{
			return kioskId;
		}
		set
		{
			kioskId = value;
		}
	}

	public int CommandID
	{
		get
		{
			return commandId;
		}
		set
		{
			commandId = value;
		}
	}

	public DateTime CreationTime
	{
		get
		{
			return creationTime;
		}
		set
		{
			creationTime = value;
		}
	}

	public DateTime ExecutionTime
	{
		get
		{
			return executionTime;
		}
		set
		{
			executionTime = value;
		}
	}

    public DateTime? ReceivedTime
    {
        get
        {
            return receivedTime;
        }
        set
        {
            receivedTime = value;
        }
    }

    public DateTime? ExecutedTime
    {
		get
		{
			return executedTime;
		}
		set
		{
			executedTime = value;
		}
	}

	public bool? ExecutedSuccess
    {
		get
		{
			return executeSuccess;
		}
		set
		{
			executeSuccess = value;
		}
	}

    public string RawArgs
    {
        get
        {
            return _args;
        }
        set
        {
            _args = value;
        }
    }

	public string ErrorMessage
    {
		get
		{
			return errorMessage;
		}
		set
		{
			errorMessage = value;
		}
	}
    /// <summary>
    /// Расширенные данные для добавления
    /// </summary>
    public string ExtendedData
	{
		get { return extendedData; }
		set { extendedData = value; }
	}

	/// <summary>
	/// Получение разобранных аргументов.
	/// </summary>
	[System.Text.Json.Serialization.JsonIgnore]
	public Dictionary<string, string> ParsedRawArgs
    {
        // Parses RawArgs afresh on every read, so callers that need the dictionary repeatedly
        // should keep it. A null RawArgs throws NullReferenceException from Split.
        get
        {
            // Splits on ';' and drops empty pieces, so a trailing or doubled separator is ignored:
            // "Port=COM3;;Speed = 9600;" gives two pairs.
            var pairsArgs = RawArgs.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries);
            var result = new Dictionary<string, string>();
            foreach (var pairArg in pairsArgs)
            {
                // Empty parts are dropped here as well. So "a=" or "=b" yields one component and
                // throws, and a value that itself contains '=' yields three components and throws
                // too.
                var components = pairArg.Split(new []{'='}, StringSplitOptions.RemoveEmptyEntries);
                if (components.Length != 2)
                {
                    throw new Exception("Формат пары аргументов должен быть <Имя>=<Значение>");
                }
                // Names are trimmed and lower-cased with the current culture, while values are
                // only trimmed: "Speed = 9600" becomes key "speed" with value "9600".
                var name = components[0].Trim().ToLower();
                var value = components[1].Trim();
                // Add throws ArgumentException on a repeated name. Because names are lower-cased
                // first, "Port=1;port=2" counts as a repeat.
                result.Add(name, value);
            }
            return result;
        }
    }

    /// <summary>
    /// The dates are formatted with the current culture, and a null RawArgs prints as empty
    /// brackets.
    /// </summary>
    public override string ToString()
	{
		return string.Format("ID: {0}, дата создания: {1}, дата выполнения: {2}, аргументы: [{3}]", this.CommandID, this.CreationTime, this.ExecutionTime, this.RawArgs);
	}
}
/// <summary>
/// Holds one device installed in a kiosk. The two nullable times and _extraParams have no
/// EmitDefaultValue setting, so they are always written, as nil when null.
/// </summary>
[DataContract(Name = "KioskDevices", Namespace = "")]
public class KioskDevices
{
    [DataMember]
    private int kioskDevId;

    [DataMember]
    private int deviceTypeId;

    [DataMember(EmitDefaultValue=false)]
    private string deviceModel;

    [DataMember(EmitDefaultValue=false)]
    private string deviceSerial;

    [DataMember(EmitDefaultValue=false)]
    private string deviceDescription;

    [DataMember]
    private DateTime timeInstalled;

    [DataMember]
    private DateTime? lastInteractionTime;

    [DataMember]
    private DateTime? _timeRemoved;

    [DataMember]
    private string _extraParams;
	/// <summary>
	/// Ctor.
	/// </summary>
	public KioskDevices()
	{
	}

	/// <summary>
	/// Takes the description last, although the field order differs. lastInteractionTime,
	/// _timeRemoved and _extraParams are left null.
	/// </summary>
	public KioskDevices(int kioskDevId, int deviceTypeId, string deviceModel, string deviceSerial, DateTime timeInstalled, string deviceDescription)
	{
		this.kioskDevId = kioskDevId;
		this.deviceTypeId = deviceTypeId;
		this.deviceModel = deviceModel;
		this.deviceSerial = deviceSerial;
		this.deviceDescription = deviceDescription;
		this.timeInstalled = timeInstalled;
	}

	public int KioskDeviceID
	{
		get
		{
			return kioskDevId;
		}
		set
		{
			kioskDevId = value;
		}
	}

	public int DeviceTypeID
	{
		get
		{
			return deviceTypeId;
		}
		set
		{
			deviceTypeId = value;
		}
	}

	public string DeviceModel
	{
		get
		{
			return deviceModel;
		}
		set
		{
			deviceModel = value;
		}
	}

	public string DeviceSerial
    {
        get
        {
            return deviceSerial;
        }
        set
        {
            deviceSerial = value;
        }
    }

	public string DeviceDescription
	{
		get
		{
			return deviceDescription;
		}
		set
		{
			deviceDescription = value;
		}
	}

	public DateTime TimeInstalled
	{
		get
		{
			return timeInstalled;
		}
		set
		{
			timeInstalled = value;
		}
	}

	public DateTime? LastInteractionTime
    {
		get
		{
			return lastInteractionTime;
		}
		set
		{
			lastInteractionTime = value;
		}
	}

    public DateTime? TimeRemoved
    {
        get
        {
            return _timeRemoved;
        }
        set
        {
            _timeRemoved = value;
        }
    }

    public string ExtraParams
    {
        get {
            return _extraParams;
        }
        set { _extraParams = value; }
    }
}

/// <summary>
/// KioskGroup carries both [Serializable] and DataContract. Under DataContractSerializer only the
/// four DataMember auto-properties are written, under their property names.
/// </summary>
[Serializable]
[DataContract(Namespace = "", Name = nameof(KioskGroup))]
public class KioskGroup : IComparable, IEquatable<KioskGroup>
{
    #region Data members

    [DataMember]
    [ObjectLogger(SearchKey = true)]
    public decimal KioskGroupId { get; set; }

    /// <summary>
    /// Gets or Sets ParentKioskGroupId
    /// </summary>
    [DataMember]
    public decimal? ParentKioskGroupId { get; set; }

    /// <summary>
    /// Описание группы
    /// </summary>
    /// <value>Описание</value>
    [DataMember]
    public string KioskGroupName { get; set; }

    /// <summary>
    /// Порядок сортировки
    /// </summary>
    [DataMember]
    public int? SortOrder { get; set; }

    #endregion

    #region Constructors

    public KioskGroup() { }

    #endregion

    public override string ToString()
    {
        return KioskGroupName;
    }

    /// <summary>
    /// Orders by KioskGroupId first, then by ParentKioskGroupId with null treated as -1. For two
    /// groups with ID 5, one with a null parent and one with parent 2, the comparison is -1 against
    /// 2, so the group without a parent sorts first.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is KioskGroup other)
        {
            var result = KioskGroupId.CompareTo(other.KioskGroupId);
            if (result == 0) result = (ParentKioskGroupId ?? -1).CompareTo(other.ParentKioskGroupId ?? -1);
            return result;
        }
        else
        {
            throw new ArgumentException("Object is not a KioskGroups");
        }
    }

    /// <summary>
    /// Only KioskGroupId decides equality. Name, parent and sort order are ignored, which matches
    /// GetHashCode using only the ID.
    /// </summary>
    public bool Equals(KioskGroup other)
    {
        return KioskGroupId.Equals(other.KioskGroupId);
    }

    /// <summary>
    /// A null argument returns false through base.Equals. Any other non-KioskGroup argument also
    /// returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return base.Equals(obj);

        if (!(obj is KioskGroup))
            return false;
        else
            return Equals(obj as KioskGroup);
    }

    public override int GetHashCode()
    {
        return KioskGroupId.GetHashCode();
    }
}

/// <summary>
/// Links one kiosk to one group. There is no Equals override, so two links with the same IDs are
/// equal only when they are the same instance.
/// </summary>
[DataContract(Namespace = "", Name = nameof(KioskGroupKiosk))]
public class KioskGroupKiosk : IComparable
{
    public KioskGroupKiosk()
    {
    }

    /// <summary>
    /// Gets or Sets KioskGroupId
    /// </summary>
    [DataMember]
    public decimal KioskGroupId { get; set; }

    /// <summary>
    /// Gets or Sets KioskId
    /// </summary>
    [DataMember]
    public int KioskId { get; set; }

    /// <summary>
    /// Orders by group, then by kiosk: (group 1, kiosk 9) sorts before (group 2, kiosk 3). A
    /// non-matching argument, null included, throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is KioskGroupKiosk other)
        {
            // Compare the object id's
            var result = KioskGroupId.CompareTo(other.KioskGroupId);
            if (result == 0) result = KioskId.CompareTo(other.KioskId);
            return result;
        }
        else
        {
            throw new ArgumentException($"Object is not a {GetType().ToString()}");
        }
    }
}

/// <summary>
/// Links a user to a kiosk group, orders by group and then by user, and uses reference equality.
/// </summary>
[DataContract(Namespace = "", Name = nameof(KioskGroupUser))]
public class KioskGroupUser : IComparable
{
    /// <summary>
    /// Ctor.
    /// </summary>
    public KioskGroupUser()
    {
    }
    [DataMember]
    public decimal KioskGroupId { get; set; }
    [DataMember]
    public decimal UserId { get; set; }

    public int CompareTo(object obj)
    {
        if (obj is KioskGroupUser other)
        {
            // Compare the object id's
            var result = KioskGroupId.CompareTo(other.KioskGroupId);
            if (result == 0) result = UserId.CompareTo(other.UserId);
            return result;
        }
        else
        {
            throw new ArgumentException($"Object is not a {GetType().ToString()}");
        }
    }
}

/// <summary>
/// KioskImportance's Equals and CompareTo go by ImportanceID only; Name, Color and Default do not
/// affect them.
/// </summary>
[DataContract(Namespace = "", Name = nameof(KioskImportance))]
public class KioskImportance : IComparable
{
    public KioskImportance()
    {
    }

    /// <summary>
    /// isDefault stays nullable, so the three-state Default can be null as well as true or false.
    /// </summary>
    public KioskImportance(int id, string name, string color, bool? isDefault)
    {
        ImportanceID = id;
        Name = name;
        Color = color;
        Default = isDefault;
    }

    [DataMember]
    public int ImportanceID { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string Color { get; set; }
    [DataMember]
    public bool? Default { get; set; }

    public override string ToString() => Name;

    /// <summary>
    /// A non-KioskImportance argument, null included, throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is KioskImportance ch)
            return this.ImportanceID.CompareTo(ch.ImportanceID);
        else
            throw new ArgumentException("Object is not a KioskImportance");
    }
        
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (obj is not KioskImportance pobj)
        {
            return false;
        }
        return this.ImportanceID == pobj.ImportanceID;
    }

    public override int GetHashCode() => ImportanceID.GetHashCode();
}

/// <summary>
/// Fields are public and marked DataMember directly, so they are serialized under these exact
/// names.
/// </summary>
[DataContract(Name = "KioskLosk", Namespace = "")]
public class KioskLosk
{
    [DataMember]
    public int KioskId;

    [DataMember]
    public int ServId;
    
    [DataMember]
    public string KioskLockValue;

    [DataMember]
    public long KioskLockId;

    public KioskLosk() { }

    /// <summary>
    /// The parameter order differs from the field order, with kioskLockId first.
    /// </summary>
    public KioskLosk(long kioskLockId, int kioskId, int servId, string kioskLockValue)
    {
        KioskLockId = kioskLockId;
        KioskId = kioskId;
        ServId = servId;
        KioskLockValue = kioskLockValue;
    }
}

/// <summary>
/// A single count value for a kiosk over one period, held in three private serialized fields.
/// </summary>
[DataContract(Name = "KioskTraffic", Namespace = "")]
public class KioskTraffic
{
    [DataMember]
    private int kioskTrafficId;

    [DataMember]
    private DateTime period;

    [DataMember]
    private int value;

    public KioskTraffic() { }

    public KioskTraffic(int kioskTrafficId, DateTime period, int value)
    {
        this.kioskTrafficId = kioskTrafficId;
        this.period = period;
        this.value = value;
    }

    public int KioskTrafficID { get => kioskTrafficId; set => kioskTrafficId = value; }
    public DateTime Period { get => period; set => period = value; }
    /// <summary>
    /// In the setter, the implicit value parameter hides the field, so this.value is needed to
    /// assign the field; in the getter, value refers to the field.
    /// </summary>
    public int Value { get => value; set => this.value = value; }
}
