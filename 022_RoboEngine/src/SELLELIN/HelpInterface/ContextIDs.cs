/*
 * Named integer topic numbers for the context-sensitive help file, kept in one place so callers
 * can pass Help.ShowContextHelp a constant instead of a bare number. ShowContextHelp hands the
 * chosen number to RH_ShowLocalHelp with the display-context option and the path of ATMHelp.chm in
 * the startup folder. Each value must therefore match a topic number defined inside that file.
 * Help.ShowHelpTOC sends zero with the contents option instead, and no constant here uses zero.
 * The class holds no state and needs no setup.
 */
namespace SELLELIN.HelpInterface;

/// <summary>
/// Every member is a const, so C# copies its value into each caller at compile time. After a value
/// is renumbered, callers in other assemblies keep the old number until they are rebuilt.
/// </summary>
public static class ContextIDs {
    /// <summary>
    /// Declaration order is not numeric order. Across the class, each integer from 1 through 144 is
    /// used exactly once, so check the whole list for a free number before adding a topic. 145 is
    /// the next unused value.
    /// </summary>
    public const int ATM_Overview = 1;
    public const int Adapters = 2;
    public const int Automation_Adapter = 3;
    public const int Automation_Trigger = 4;
    public const int Automation_Endpoint = 5;
    public const int JMS_Adapter = 6;
    public const int JMS_Trigger = 7;
    public const int JMS_Endpoint = 8;
    public const int MSSQL_Adapter = 9;
    public const int MSSQL_Endpoint = 10;
    public const int Oracle_Adapter = 11;
    public const int Oracle_Endpoint = 12;
    public const int Unidirectional_Map = 13;
    public const int Function_Map = 14;
    public const int SQL_Insert_Message_Path = 15;
    public const int SQL_Update_Message_Path = 16;
    public const int SQL_Select_Message_Path = 17;
    public const int Function_Call_Message_Path = 18;
    public const int Unidirectional_Message_Path = 19;
    public const int Audit_Log = 20;
    public const int System_Log = 21;
    public const int Network_Browser = 25;
    public const int Appliance_Status = 26;
    public const int General_Administration = 27;
    public const int Network_Administration = 28;
    public const int System_Administration = 29;
    public const int Time_Management = 30;
    public const int License_Management = 31;
    public const int Log_Configuration = 32;
    public const int User_Administration = 33;
    public const int Database_Schema = 34;
    public const int XML_Schema = 35;
    public const int Tag_Lists = 36;
    public const int Prototypes = 37;
    public const int Maps = 38;
    public const int Message_Paths = 39;
    /// <summary>
    /// Tag_List (40) and Tag_Lists (36) are separate topics whose names differ only by a trailing
    /// s, so check the exact name when choosing one.
    /// </summary>
    public const int Tag_List = 40;
    public const int Schemas = 41;
    public const int Prototype_Groups = 42;
    public const int Project_Status = 43;
    public const int Projects = 44;
    /// <summary>
    /// Transaction_Log (22) sits away from its numeric neighbours, as do Message_Path_Links (23),
    /// Events_Requiring_Attention (24), Database_Enumeration (48) and the two DB2 entries (59, 60).
    /// Moving a line changes nothing, because only the value is passed on.
    /// </summary>
    public const int Transaction_Log = 22;
    public const int Appliance_Trigger_and_Endpoint_Status = 45;
    public const int Endpoint_Status = 46;
    public const int Trigger_Status = 47;
    public const int Subnet_Settings = 49;
    public const int Message_Path_Links = 23;
    public const int Events_Requiring_Attention = 24;
    public const int Database_Enumeration = 48;
    public const int User_Dialog = 50;
    public const int Ethernet_Settings = 51;
    public const int Order_By = 52;
    public const int Where_Clause = 53;
    public const int MySQL_Adapter = 54;
    public const int MySQL_Endpoint = 55;
    public const int TCP_IP_Adapter = 56;
    public const int TCP_IP_Endpoint = 57;
    public const int TCP_IP_Trigger = 58;
    public const int Email_Adapter = 61;
    public const int Email_Endpoint = 62;
    public const int Email_Trigger = 63;
    public const int FTP_Adapter = 64;
    public const int FTP_Endpoint = 65;
    public const int FTP_Trigger = 66;
    public const int Access_Excel_Adapter = 67;
    public const int Access_Excel_Endpoint = 68;
    public const int Update_Administration = 69;
    public const int Supervisory_Controller_Settings = 70;
    public const int Network_Diagnostics = 71;
    public const int Ascii_Schema = 72;
    public const int WMQ_Adapter = 73;
    public const int WMQ_Endpoint = 74;
    public const int WMQ_Trigger = 75;
    public const int Binary_Schema = 76;
    public const int Modbus_Device = 77;
    public const int FTP_Profiles = 78;
    public const int FTP_Settings = 79;
    public const int SMTP_Profiles = 80;
    public const int SMTP_Settings = 81;
    public const int Tags_Status = 82;
    /// <summary>
    /// The plural in DB2_Adapters is part of the identifier, unlike the singular names of the other
    /// adapter topics, so callers must spell it this way.
    /// </summary>
    public const int DB2_Adapters = 59;
    public const int DB2_Endpoint = 60;
    public const int Advanced_Ethernet_Settings = 83;
    public const int Network_Routing = 84;
    public const int Configuration_Overview = 85;
    public const int Email_Notification_Adapter = 86;
    public const int Email_Notification_Endpoint = 87;
    public const int Siemens_Tag = 88;
    public const int Modbus_Tag = 89;
    public const int Project_Settings = 90;
    public const int Functoids = 91;
    public const int Network_Snoopers = 92;
    public const int Creating_a_Network_Snooper = 93;
    public const int System_Limits = 94;
    public const int Bidirectional_Message_Path = 95;
    public const int GE_Tag = 96;
    public const int Search_and_Replace = 97;
    public const int User_Functoids = 98;
    public const int MSMQ_Adapter = 99;
    public const int MSMQ_Endpoint = 100;
    public const int MSMQ_Trigger = 101;
    public const int Web_Service_Adapter = 102;
    public const int Web_Service_Trigger = 103;
    /// <summary>
    /// Some protocols have a separate _Advanced topic with its own number, such as
    /// Oracle_Adapter_Advanced (104) beside Oracle_Adapter (11), and the MQTT pair at 118 and 119.
    /// </summary>
    public const int Oracle_Adapter_Advanced = 104;
    public const int Web_Service_Client_Adapter = 105;
    public const int Web_Service_Client_Endpoint = 106;
    public const int REST_Web_Service_Client_Adapter = 107;
    public const int REST_Web_Service_Client_Endpoint = 108;
    public const int REST_Web_Service_Adapter = 109;
    public const int REST_Web_Service_Trigger = 110;
    public const int Device = 111;
    public const int JSON_Schema = 112;
    public const int CouchDB_Adapter = 113;
    public const int CouchDB_Endpoint = 114;
    public const int MQTT_Adapter = 115;
    public const int MQTT_Endpoint = 116;
    public const int MQTT_Trigger = 117;
    public const int MQTT_Endpoint_Advanced = 118;
    public const int MQTT_Trigger_Advanced = 119;
    public const int Certificate_Manager = 120;
    /// <summary>
    /// REST_Client_Adapter (121) and REST_Web_Service_Client_Adapter (107) are distinct values
    /// despite their close names; the same holds for their endpoints (122 and 108).
    /// </summary>
    public const int REST_Client_Adapter = 121;
    public const int REST_Client_Endpoint = 122;
    public const int Get_Data_Message_Path = 123;
    public const int Controllers = 124;
    public const int Databases_Applications = 125;
    public const int Transactions = 126;
    public const int DB_Insert_Transaction = 127;
    public const int DB_Select_Transaction = 128;
    public const int DB_Update_Transaction = 129;
    public const int Procedure_Transaction = 130;
    public const int Outbound_Transaction = 131;
    public const int Inbound_Transaction = 132;
    public const int Bi_Directional_Transaction = 133;
    public const int Get_Data_Transaction = 134;
    public const int Select_Application = 135;
    public const int Select_Automation_Endpoint = 136;
    public const int Select_Database = 137;
    public const int Select_Schema = 138;
    public const int Select_Table = 139;
    public const int Select_Trigger = 140;
    public const int Adapter_Endpoints = 141;
    public const int Select_Procedure = 142;
    public const int PostgreSql_Adapter = 143;
    /// <summary>
    /// This holds the highest value, 144. Like every entry, it only reaches a page if ATMHelp.chm
    /// maps a topic to that number, because ShowContextHelp passes the value through unchanged.
    /// </summary>
    public const int PostgreSql_Endpoint = 144;
}
