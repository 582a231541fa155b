/*
 * Builds XML fragments that describe a device's driver variables and splices them into a template
 * string in place of comment placeholders such as "<!--***AllVariables_Warm_Current***-->".
 * CreateAllVariables is the entry point. It clamps and stores the module count, then fills the
 * DeviceInfo and Common placeholders. It then builds one group for each enabled Warm and Gas
 * archive kind and for each enabled event archive. Each group's contents come from the per-type
 * builders, which assemble Pipe, WarmInput and ExtParam subgroups from CreateGroupStart and
 * CreateElement. The stored module count is the only shared state, so what the per-type builders
 * emit depends on the last CreateAllVariables call, or on the default of one.
 */
using System;
using System.Linq;
using System.Text;

namespace Vkt8
{
  /// <summary>
  /// Генератор описания для драйвера
  /// </summary>
  public class CVkt8DescriptionGenerator
  {

    /// <summary>
    /// Максимальное кол-во измер. каналов
    /// </summary>
    private int m_MaxMeasureModuleCnt;
    
    /// <summary>
    /// Конструктор
    /// </summary>
    public CVkt8DescriptionGenerator()
    {
      // Starts at one module, so a per-type builder called before CreateAllVariables emits the
      // single-module layout: 8 Warm pipes or 4 Gas pipes. CreateAllVariables later overwrites
      // this with its clamped argument.
      m_MaxMeasureModuleCnt = 1;
    }


    #region Создание описания
    
    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneWarmType(int ArchType, string pParentPath)
    {
      // Produces the inner contents of one Warm archive group, without its opening or closing tag.
      // These are a DateTime item followed by three runs of groups: Pipe_1..Pipe_K, then
      // WarmInput_1..WarmInput_K, then ExtParam_1..ExtParam_K, where K = 8 × module count. With 2
      // modules that is 16 of each, 48 groups in all. ArchType is the kind index chosen by
      // CreateAllVariables and is handed unchanged to every child builder.
      int cnt;
      string sTemp;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");

      String sName, sDispname, sPath;
      sName = null; sDispname = null; sPath = null; sTemp = null;

      cnt = 0;

      oVariablesDescription = new StringBuilder("");

      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";

      int uiIsArchive = 0;
      string sSysValueType = "";
      int uiIsWriteable = 0;

      //Дата/время
      sPath = pParentPath;
      sName = "DateTime";
      sDispname = "Дата/время";
      // The timestamp is marked as archived for every kind except 0, the current-values group.
      // This is the same rule each child builder applies to its own items.
      uiIsArchive = (ArchType == 0)?0:1;
      sSysValueType = "System.DateTime";
      sTemp = CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType);
      oVariablesDescription.Append(sTemp);

      //Труба 
      for (cnt = 0; cnt < m_MaxMeasureModuleCnt * 8; cnt++)
      {
        // The index is zero-based here, and the child builder adds one, so cnt 0 yields "Pipe_1".
        sTemp = CreateAllVariables4OneWarmType_OnePipe(ArchType, pParentPath, cnt);
        oVariablesDescription.Append(sTemp);
      }

      //Т.В.
      for (cnt = 0; cnt < m_MaxMeasureModuleCnt * 8; cnt++)
      {
        // All input groups come after all pipe groups rather than interleaved per module, so the
        // output order is every Pipe, then every WarmInput, then every ExtParam.
        sTemp = CreateAllVariables4OneWarmType_OneWarmInput(ArchType, pParentPath, cnt);
        oVariablesDescription.Append(sTemp);
      }

      //ДП
      for (cnt = 0; cnt < m_MaxMeasureModuleCnt * 8; cnt++)
      {
        // The same extra-parameter builder serves both Warm and Gas, so a change to it alters both
        // group types.
        sTemp = CreateAllVariables4OneExtParam(ArchType, pParentPath, cnt);
        oVariablesDescription.Append(sTemp);
      }

      string oTemp;
      oTemp = oVariablesDescription.ToString();

      return oTemp;
    }


    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneGasType(int ArchType, string pParentPath)
    {
      // Works like the Warm version but emits no WarmInput groups and half as many pipes. There
      // are 8 × module count / 2 Pipe groups and 8 × module count ExtParam groups. With 3 modules,
      // 24 / 2 = 12 pipes and 24 extra parameters. The division is exact because the product is
      // always a multiple of 8.
      int cnt;
      string sTemp;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");

      String sName, sDispname, sPath;
      sName = null; sDispname = null; sPath = null; sTemp = null;

      cnt = 0;

      oVariablesDescription = new StringBuilder("");

      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";

      int uiIsArchive = 0;
      string sSysValueType = "";
      int uiIsWriteable = 0;

      //Дата/время
      sPath = pParentPath;
      sName = "DateTime";
      sDispname = "Дата/время";
      uiIsArchive = (ArchType == 0)?0:1;
      sSysValueType = "System.DateTime";
      // The timestamp takes the same archive flag as in the Warm builder: false only for kind 0.
      sTemp = CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType);
      oVariablesDescription.Append(sTemp);

      //Труба 
      for (cnt = 0; cnt < m_MaxMeasureModuleCnt * 8/2; cnt++)
      {
        // Gas pipes use their own builder with a different item set but the same "Pipe_N" naming.
        // Warm and Gas pipe paths therefore differ only in their parent group.
        sTemp = CreateAllVariables4OneGasType_OnePipe(ArchType, pParentPath, cnt);
        oVariablesDescription.Append(sTemp);
      }

      //ДП
      for (cnt = 0; cnt < m_MaxMeasureModuleCnt * 8; cnt++)
      {
        sTemp = CreateAllVariables4OneExtParam(ArchType, pParentPath, cnt);
        oVariablesDescription.Append(sTemp);
      }

      string oTemp;
      oTemp = oVariablesDescription.ToString();

      return oTemp;
    }
    

    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneExtParam(int ArchType, string pParentPath, int ExtParamNo)
    {
      // Builds one complete ExtParam_N group: the opening tag, four items and the closing tag. For
      // parent "AllVariables.Gas.ArchDaily" and ExtParamNo 2, the group kind is
      // "Group___AllVariables.Gas.ArchDaily.ExtParam_3" and the item kinds end in
      // "ExtParam_3.Value", ".NSmin", ".NSmax" and ".NSots". Value is a Single and the three NS
      // items are UInt16. All four share one archive flag and none is marked writeable.
      string sPath, sDispname, sName;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");
      String sTemp;
      int uiIsArchive, uiIsWriteable;
      string sSysValueType;
      System.Text.StringBuilder oRetVal = null;

      oVariablesDescription = null; sName = null; sDispname = null; sPath = null; sTemp = null; sSysValueType = null; oRetVal = null;

      oVariablesDescription = new StringBuilder("");
      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";
      sSysValueType = "";

      // Kind 0 yields isArchive false; every other kind yields true.
      uiIsArchive = (ArchType == 0)?0:1;
      uiIsWriteable = 0;

      sName = String.Format("ExtParam_{0}", ExtParamNo + 1);
      sPath = pParentPath + "." + sName;
      sDispname = String.Format("ДП {0}", ExtParamNo + 1);
      // The tag from CreateGroupStart stays open, so each CreateElement appended below becomes its
      // child until the explicit close at the end.
      oVariablesDescription = new StringBuilder(CreateGroupStart(sPath, sDispname));

      //Value
      sName = "Value";
      sDispname = "Значение";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //NSmin
      sName = "NSmin";
      sDispname = "НС min";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //NSmax
      sName = "NSmax";
      sDispname = "НС max";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //NSots
      sName = "NSots";
      sDispname = "НС отс";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      // Closes the group opened above. Without it the caller's enclosing element would swallow the
      // following siblings.
      oVariablesDescription.Append("</Element>\r\n");

      oRetVal = new StringBuilder("");
      // The returned string is exactly the text built above.
      oRetVal.Append(oVariablesDescription);

      string sRetVal = oRetVal.ToString();

      return sRetVal;
    }


    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneWarmType_OneWarmInput(int ArchType, string pParentPath, int WiNo)
    {
      // Builds one WarmInput_N group whose items depend on ArchType. dT, dM, NSdT, NSdisb and NSQ
      // are always present. Q and NonCalcTime appear only for archive kinds (ArchType ≠ 0). The
      // three Double totals appear only for kinds 0, 2, 3 and 4. So kind 0 gives 5 + 3 = 8 items,
      // kind 1 gives 5 + 2 = 7, kind 2 gives 5 + 2 + 3 = 10, and kind 5 gives 7.
      string sPath, sDispname, sName;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");
      String sTemp;
      int uiIsArchive, uiIsWriteable;
      string sSysValueType;
      System.Text.StringBuilder oRetVal = null;

      oVariablesDescription = null; sName = null; sDispname = null; sPath = null; sTemp = null; sSysValueType = null; oRetVal = null;

      oVariablesDescription = new StringBuilder("");
      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";
      sSysValueType = "";

      uiIsArchive = (ArchType == 0)?0:1;
      uiIsWriteable = 0;

      sName = String.Format("WarmInput_{0}", WiNo+1);
      sPath = pParentPath + "." + sName;
      sDispname = String.Format("ТВ {0}", WiNo+1);
      // Opens the group "pParentPath.WarmInput_N", for example
      // "AllVariables.Warm.ArchHour.WarmInput_1" when WiNo is 0.
      oVariablesDescription = new StringBuilder(CreateGroupStart(sPath, sDispname));


      //dT
      sName = "dT";
      sDispname = "dT";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //dM
      sName = "dM";
      sDispname = "dM";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      // Q and NonCalcTime sit between dM and NSdT, because child order follows append order.
      if(ArchType != 0)
      {
        //Q
        sName = "Q";
        sDispname = "Q";
        sSysValueType = "System.Single";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      }

      if (ArchType != 0)
      {
        //ВОС
        sName = "NonCalcTime";
        sDispname = "ВОС";
        sSysValueType = "System.Single";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      }


      //NSdT
      sName = "NSdT";
      sDispname = "НС dT";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //NSdisb
      sName = "NSdisb";
      sDispname = "НС дисб.";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //NSQ
      sName = "NSQ";
      sDispname = "НС Q";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      
      
            
      // Totals are emitted for kinds 0, 2, 3 and 4 but not for 1 or 5. Warm is never given kind 4
      // by CreateAllVariables, so in practice the Warm hourly and register groups are the ones
      // without totals.
      if (((ArchType == 0) || (ArchType == 2) || (ArchType == 3) || (ArchType == 4)))
      {
        //ItogdM
        sName = "ItogdM";
        sDispname = "dMитог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ItogQ
        sName = "ItogQ";
        sDispname = "Qитог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ВОС итог
        sName = "ItogNonCalcTime";
        sDispname = "ВОС итог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      }  


      // Closes the WarmInput group.
      oVariablesDescription.Append("</Element>\r\n");

      oRetVal = new StringBuilder("");
      oRetVal.Append(oVariablesDescription);

      string sRetVal = oRetVal.ToString();

      return sRetVal;
    }


    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneWarmType_OnePipe(int ArchType, string pParentPath, int PipeNo)
    {
      // Builds one Warm Pipe_N group. It always holds 15 items: WiNum, then T and P each with
      // their two UInt16 limits, then V and M, then the six status items from Vmin to Vapp. Kind 0
      // adds F, and kinds 0, 2, 3 and 4 add ItogV and ItogM. That gives 18 items for kind 0, 17
      // for kinds 2 and 3, and 15 for kinds 1 and 5. Item names never change with the kind; only
      // display labels do.
      string sPath, sDispname, sName;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");
      String sTemp;
      int uiIsArchive, uiIsWriteable;
      string sSysValueType;
      System.Text.StringBuilder oRetVal = null;

      oVariablesDescription = null; sName = null; sDispname = null; sPath = null; sTemp = null; sSysValueType = null; oRetVal = null;

      oVariablesDescription = new StringBuilder("");
      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";
      sSysValueType = "";

      // The archive flag follows the same kind-0 rule as the other builders.
      uiIsArchive = (ArchType == 0)?0:1;
      uiIsWriteable = 0;

      sName = String.Format("Pipe_{0}", PipeNo+1);
      sPath = pParentPath + "." + sName;
      sDispname = String.Format("Труба {0}", PipeNo+1);
      // Opens the group "pParentPath.Pipe_N" with the pipe number shifted to one-based.
      oVariablesDescription = new StringBuilder(CreateGroupStart(sPath, sDispname));

      //№ ТВ
      sName = "WiNum";
      sDispname = "№ ТВ";
      sSysValueType = "System.UInt16";
      // WiNum is the first child of every Warm pipe group and is absent from Gas pipes.
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));      

      //T
      sName = "T";
      sDispname = "T";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Tmin
      sName = "Tmin";
      sDispname = "НС Tmin";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Tmax
      sName = "Tmax";
      sDispname = "НС Tmax";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //P
      sName = "P";
      sDispname = "P";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Pmin
      sName = "Pmin";
      sDispname = "НС Pmin";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Pmax
      sName = "Pmax";
      sDispname = "НС Pmax";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));


      //V
      sName = "V";
      // For kind 0 the label uses G in place of V, but the item name stays "V". The path
      // "…Pipe_N.V" is therefore identical across kinds and only the displayed text differs.
      sDispname = ((ArchType == 0)?"Gо":"V");
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //M
      sName = "M";
      sDispname = ((ArchType == 0)?"Gм":"M");
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vmin
      sName = "Vmin";
      // The status items follow the same labelling switch as V and M, with "НС G…" labels for kind
      // 0 and "НС V…" labels otherwise.
      sDispname = ((ArchType == 0)?"НС Gmin":"НС Vmin");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vmax
      sName = "Vmax";
      sDispname = ((ArchType == 0)?"НС Gmax":"НС Vmax");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vots
      sName = "Vots";
      sDispname = ((ArchType == 0)?"НС Gотс":"НС Vотс");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Vsost
      sName = "Vsost";
      sDispname = ((ArchType == 0)?"НС Gнас":"НС Vнас");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vsost1
      sName = "Vsost1";
      sDispname = ((ArchType == 0)?"НС Gпер":"НС Vпер");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vapp
      sName = "Vapp";
      sDispname = ((ArchType == 0)?"НС Gапп":"НС Vапп");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      // F is emitted only in the current-values group and never in any archive group.
      if(ArchType == 0)
      {
        //F
        sName = "F";
        sDispname = "Ф";
        sSysValueType = "System.Single";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      }

      
            
      // These totals are Double, unlike the Single V and M above, and follow the same kind set (0,
      // 2, 3, 4) as the WarmInput totals.
      if (((ArchType == 0) || (ArchType == 2) || (ArchType == 3) || (ArchType == 4)))
      {
        //ItogV
        sName = "ItogV";
        sDispname = "Vитог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ItogM
        sName = "ItogM";
        sDispname = "Mитог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));


      }  

      // Closes the Pipe group.
      oVariablesDescription.Append("</Element>\r\n");

      oRetVal = new StringBuilder("");
      oRetVal.Append(oVariablesDescription);

      string sRetVal = oRetVal.ToString();

      return sRetVal;
    }
    

    /// <summary>
    /// Создает элемент структуры групп переменных PARM*.DRV для всех текущих параметров.
    /// </summary>
    /// <param name="pParentPath">Путь к внешней группе</param>
    public string CreateAllVariables4OneGasType_OnePipe(int ArchType, string pParentPath, int PipeNo)
    {
      // Builds one Gas Pipe_N group with 21 items in every kind: T and its two limits, Pa, Pi, dP
      // and the P limits, Vr, Vnu and Vrds, the five status items, C, CO2, N2, R0 and NonCalcTime.
      // Kinds 0, 2, 3 and 4 add four Double totals, giving 25 items. Kinds 1 and 5 stay at 21.
      // There is no WiNum or F item here.
      string sPath, sDispname, sName;
      System.Text.StringBuilder oVariablesDescription = new StringBuilder("");
      String sTemp;
      int uiIsArchive, uiIsWriteable;
      string sSysValueType;
      System.Text.StringBuilder oRetVal = null;

      oVariablesDescription = null; sName = null; sDispname = null; sPath = null; sTemp = null; sSysValueType = null; oRetVal = null;

      oVariablesDescription = new StringBuilder("");
      sName = "";
      sDispname = "";
      sPath = "";
      sTemp = "";
      sSysValueType = "";

      uiIsArchive = (ArchType == 0)?0:1;
      uiIsWriteable = 0;

      sName = String.Format("Pipe_{0}", PipeNo+1);
      sPath = pParentPath + "." + sName;
      sDispname = String.Format("Труба {0}", PipeNo+1);
      // Uses the same group naming as the Warm pipe builder, so only the parent path tells the two
      // apart.
      oVariablesDescription = new StringBuilder(CreateGroupStart(sPath, sDispname));


      //T
      sName = "T";
      sDispname = "T";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Tmin
      sName = "Tmin";
      sDispname = "НС Tmin";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Tmax
      sName = "Tmax";
      sDispname = "НС Tmax";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Pa
      sName = "Pa";
      sDispname = "Pа";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Pi
      sName = "Pi";
      sDispname = "Pи";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //dP
      sName = "dP";
      sDispname = "dP";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Pmin
      sName = "Pmin";
      sDispname = "НС Pmin";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Pmax
      sName = "Pmax";
      sDispname = "НС Pmax";
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Vr
      sName = "Vr";
      // As in the Warm pipe builder, kind 0 swaps the V prefix of the label for G while the item
      // name stays fixed.
      sDispname = ((ArchType == 0)?"Gр":"Vр");
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Vnu
      sName = "Vnu";
      sDispname = ((ArchType == 0)?"Gну":"Vну");
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Vrds
      sName = "Vrds";
      sDispname = ((ArchType == 0)?"Gрдс":"Vрдс");
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vmin
      sName = "Vmin";
      sDispname = ((ArchType == 0)?"НС Gmin":"НС Vmin");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vmax
      sName = "Vmax";
      sDispname = ((ArchType == 0)?"НС Gmax":"НС Vmax");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vots
      sName = "Vots";
      sDispname = ((ArchType == 0)?"НС Gотс":"НС Vотс");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //Vapp
      sName = "Vapp";
      sDispname = ((ArchType == 0)?"НС Gапп":"НС Vапп");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //Vrdsns
      sName = "Vrdsns";
      sDispname = ((ArchType == 0)?"НС Gрдс":"НС Vрдс");
      sSysValueType = "System.UInt16";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));


      //C
      sName = "C";
      sDispname = "C";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //CO2
      sName = "CO2";
      sDispname = "CO2";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //N2
      sName = "N2";
      sDispname = "N2";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      
      //R0
      sName = "R0";
      sDispname = "R0";
      sSysValueType = "System.Single";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

      //NonCalcTime
      //ВОС
      sName = "NonCalcTime";
      // Unlike WarmInput, this NonCalcTime item is present in every kind, including 0, and is
      // typed Double.
      sDispname = "ВОС";
      sSysValueType = "System.Double";
      oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));


      
            
      // Gas is also given kind 4, so its decadal groups carry totals, while its hourly and
      // register groups do not.
      if (((ArchType == 0) || (ArchType == 2) || (ArchType == 3) || (ArchType == 4)))
      {
        //ItogVr
        sName = "ItogVr";
        sDispname = "Vр итог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ItogVnu
        sName = "ItogVnu";
        sDispname = "Vну итог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ItogVrds
        sName = "ItogVrds";
        sDispname = "Vрдс итог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));

        //ВОС итог
        sName = "ItogNonCalcTime";
        sDispname = "ВОС итог";
        sSysValueType = "System.Double";
        oVariablesDescription.Append(CreateElement(sPath, sName, sDispname, uiIsArchive, uiIsWriteable, sSysValueType));
      }
      
      

      // Closes the Pipe group.
      oVariablesDescription.Append("</Element>\r\n");

      oRetVal = new StringBuilder("");
      oRetVal.Append(oVariablesDescription);

      string sRetVal = oRetVal.ToString();

      return sRetVal;
    }


    

    /// <summary>
    /// Создает элемент описания переменных для прибора. 
    /// </summary>
    /// <param name="pSrc">Строка, в которой заменяется описание переменных</param>
    public string CreateAllVariables(string pSrc, int MaxMeasureModuleCnt, int EnableCurrent
      , int EnableHourArchive, int EnableDailyArchive, int EnableMonthArchive, int EnableDecArchive
      , int EnableRegisterArch, int EnableChangeBd, int EnableArchiveAdmin)
    {
      // Returns pSrc with placeholders replaced. Each Enable* argument turns its group off only
      // when it equals 0; any other value turns it on. The steps run in this order: store the
      // module count, fill DeviceInfo and Common, fill up to 2 × 6 Warm and Gas archive groups,
      // then fill the two event archives. A disabled group's placeholder stays in the text
      // untouched, and a placeholder that pSrc does not contain leaves pSrc unchanged.
      String sPath, sDispname, sName;
      System.Text.StringBuilder oVariablesDescription = null;
      String sTemp;
      String sParentAdr;
      int cnt, uiGroupNo;
      string sSelector;
      int uiGroupCnt, cntGroup, uiGroupAddr;
      string oTemp;

      sPath = null; sDispname = null; sName = null; sTemp = null; sParentAdr = null; oVariablesDescription = null; sSelector = null; oTemp = null;

      // The count is clamped to 1..4: 0 or a negative value becomes 1, 7 becomes 4, and 3 stays 3.
      // It must be stored before the loops below, because every per-type builder reads the field
      // rather than taking it as a parameter.
      m_MaxMeasureModuleCnt = MaxMeasureModuleCnt;
      if (m_MaxMeasureModuleCnt <= 0)
        m_MaxMeasureModuleCnt = 1;
      if (m_MaxMeasureModuleCnt > 4)
        m_MaxMeasureModuleCnt = 4;

      // Each call replaces one fixed placeholder and is independent of the module count and of the
      // Enable flags.
      pSrc = CreateCommonAllVariables(pSrc);
      pSrc = CreateAllVariables_Common(pSrc);

      // The outer index selects Warm (0) or Gas (1). The inner index is the archive kind: 0
      // Current, 1 ArchHour, 2 ArchDaily, 3 ArchMonth, 4 ArchDec, 5 ArchRegister. The inner index
      // is passed on as ArchType, so the numeric checks in the builders rely on this case
      // numbering.
      for (uiGroupCnt = 0; uiGroupCnt < 2; uiGroupCnt++)
      {
        for (cntGroup = 0; cntGroup < 6; cntGroup++)
        {
          oVariablesDescription = new StringBuilder("");

          sName = "";
          sDispname = "";
          sPath = "";
          sTemp = "";
          

          if (uiGroupCnt == 0)
          {
            sPath = "AllVariables.Warm";
            // This prefix is completed below with "_" plus the group name plus "***-->". For
            // example, Warm with kind 1 gives "<!--***AllVariables_Warm_ArchHour***-->".
            oTemp = "<!--***AllVariables_Warm";
          }
          else
          {
            sPath = "AllVariables.Gas";
            oTemp = "<!--***AllVariables_Gas";
          }
          
          switch (cntGroup)
          {
            case 0:
              // Inside the switch, continue moves to the next cntGroup, so the Replace below is
              // skipped and the placeholder remains.
              if (EnableCurrent == 0)
                continue;
              sName = "Current";
              sDispname = "Текущие";
              break;
            case 1:
              if (EnableHourArchive == 0)
                continue;
              sName = "ArchHour";
              sDispname = "Архив часовой";
              break;
            case 2:
              if (EnableDailyArchive == 0)
                continue;
              sName = "ArchDaily";
              sDispname = "Архив суточный";
              break;
            case 3:
              if (EnableMonthArchive == 0)
                continue;
              sName = "ArchMonth";
              sDispname = "Архив месячный";
              break;
            case 4:
              // The decadal kind is skipped for Warm even when EnableDecArchive is set, so only
              // Gas ever gets an ArchDec group.
              if (uiGroupCnt == 0)
                continue;
              if (EnableDecArchive == 0)
                continue;
              sName = "ArchDec";
              sDispname = "Архив декадный";
              break;
            case 5:
              if (EnableRegisterArch == 0)
                continue;
              sName = "ArchRegister";
              sDispname = "Архив регистратор";
              break;
            default:
              continue;
          }

          oTemp = oTemp + "_" + sName + "***-->";

          sPath = sPath + "." + sName;
          // The group path is built from the type and the kind, for example
          // "AllVariables.Gas.ArchMonth". It becomes the kind of the group tag and the prefix of
          // every item inside it.
          oVariablesDescription = new StringBuilder(CreateGroupStart(sPath, sDispname));

          sSelector = "";
          if (uiGroupCnt == 0)
          {
            // The builder receives the full group path, so its DateTime item and subgroups nest
            // under it, for example "AllVariables.Warm.Current.Pipe_1.T".
            sSelector = CreateAllVariables4OneWarmType(cntGroup, sPath);
          }
          else
          {
            sSelector = CreateAllVariables4OneGasType(cntGroup, sPath);
          }

          oVariablesDescription.Append(sSelector);
          // Closes the kind group opened before the builder's output was appended.
          oVariablesDescription.Append("</Element>\r\n");

          // String.Replace substitutes every occurrence, so a template that repeats a placeholder
          // receives the same block at each spot.
          pSrc = pSrc.Replace(oTemp, oVariablesDescription.ToString());
        }
      }
      
      

      //////////////////////////////////////////    
      //Архивы изменений/сообщений
      //////////////////////////////////////////    
      for (uiGroupCnt = 0; uiGroupCnt < 2; uiGroupCnt++)
      {
        // The two event archives each become a group holding one String item named "Text", which
        // is never archived and never writeable. Index 0 is gated by EnableChangeBd and index 1 by
        // EnableArchiveAdmin.
        oVariablesDescription = new StringBuilder("");

        sName = "";
        sDispname = "";
        sTemp = "";
        sParentAdr = "";
        // The path already ends with a dot, so sPath + sName gives "AllVariables.ArchiveChangeBD".
        // The placeholder, by contrast, uses an underscore:
        // "<!--***AllVariables_ArchiveChangeBD***-->".
        sPath = "AllVariables.";
        oTemp = "<!--***AllVariables";

        switch (uiGroupCnt)
        {
          case 0:
            if (EnableChangeBd == 0)
              continue;
            sName = "ArchiveChangeBD";
            sDispname = "Архив изм. БД";
            break;
          case 1:
            if (EnableArchiveAdmin == 0)
              continue;
            sName = "ArchiveAdminEvents";
            sDispname = "Архив адм. событий";
            break;
          default:
            continue;
        }

        oTemp = oTemp + "_" + sName + "***-->";

        // The group path here is "AllVariables." plus the archive name, with no Warm or Gas level.
        oVariablesDescription = new StringBuilder(CreateGroupStart(sPath + sName, sDispname));

        String sItemName = "Text";
        sDispname = "Запись";
        String sSysValueType = "System.String";
        int uiIsArchive = 0;
        int uiIsWriteable = 0;
        sTemp = CreateElement(sPath + sName
                                , sItemName
                                , sDispname
                                , uiIsArchive
                                , uiIsWriteable
                                , sSysValueType);
        oVariablesDescription.Append(sTemp);

        oVariablesDescription.Append("</Element>\r\n");

        // The placeholder is replaced only for an enabled archive; otherwise the continue in the
        // switch leaves it in place.
        pSrc = pSrc.Replace(oTemp, oVariablesDescription.ToString());
      }

      string sTempRet;
      // The result is the template after all the replacements above, applied in sequence.
      sTempRet = pSrc;

      return sTempRet;
    }

    /// <summary>
    /// Создает Общие переменные
    /// </summary>
    public string CreateCommonAllVariables(string pSrc)
    {
      // Delegates to the DeviceInfo step only. The Common placeholder is filled separately by
      // CreateAllVariables_Common, which CreateAllVariables calls next.
      pSrc = CreateAllVariables_DeviceInfo(pSrc);

      string sTempRet;
      sTempRet = pSrc;

      return sTempRet;
    }

    /// <summary>
    /// Replaces "&lt;!--***AllVariables_DeviceInfo***--&gt;" with six fixed items under
    /// AllVariables.DeviceInfo: DeviceType, SoftwareVersion, HardwareVersion, ByteOrder, WordOrder
    /// and ReleaseDate. All six are typed String, non-archive and non-writeable. They are written
    /// inline rather than through CreateElement, and no group tag is emitted here, so any enclosing
    /// element must come from pSrc.
    /// </summary>
    public string CreateAllVariables_DeviceInfo(string pSrc)
    {
      System.Text.StringBuilder oVariablesDescription = null; 
      String oTemp, sName, sDispname, sTemp;
      oVariablesDescription = null; oTemp = null; sName = null; sDispname = null; sTemp = null;

      oVariablesDescription = new StringBuilder("");

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.DeviceType\" displayName=\"Тип прибора\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.SoftwareVersion\" displayName=\"Прогр. версия\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.HardwareVersion\" displayName=\"Апп. версия\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.ByteOrder\" displayName=\"Порядок байт\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.WordOrder\" displayName=\"Порядок слов\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.ReleaseDate\" displayName=\"Дата создания ПО\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      // Replaces every occurrence; if pSrc lacks the placeholder, the input is returned unchanged.
      pSrc = pSrc.Replace("<!--***AllVariables_DeviceInfo***-->", oVariablesDescription.ToString());

      string sTempRet;
      sTempRet = pSrc;

      return sTempRet;
    }

    /// <summary>
    /// Replaces "&lt;!--***AllVariables_Common***--&gt;" with a single item,
    /// AllVariables.Common.CurrentDateTime, whose data-type default is System.DateTime. As with
    /// DeviceInfo, no enclosing group tag is produced here.
    /// </summary>
    public string CreateAllVariables_Common(string pSrc)
    {
      System.Text.StringBuilder oVariablesDescription = null; ;
      String oTemp, sName, sDispname, sTemp;
      oVariablesDescription = null; oTemp = null; sName = null; sDispname = null; sTemp = null;

      oVariablesDescription = new StringBuilder("");

      sTemp = "\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.Common.CurrentDateTime\" displayName=\"Текущая дата/время\" isArchive=\"false\">\r\n\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.DateTime\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t<Type valueType=\"System.String\" />\r\n\t\t\t\t\t</Property>\r\n\t\t\t\t\t</Element>\r\n";
      oVariablesDescription.Append(sTemp);

      // Replaces every occurrence of the Common placeholder; a template without it passes through
      // unchanged.
      pSrc = pSrc.Replace("<!--***AllVariables_Common***-->", oVariablesDescription.ToString());

      string sTempRet;
      sTempRet = pSrc;

      return sTempRet;
    }

    /// <summary>
    /// Returns only the opening tag of a group element. The caller must append
    /// "&lt;/Element&gt;\r\n" after the children. For example, path "AllVariables.Gas.ArchDec" and
    /// name "Архив декадный" give kind="Group___AllVariables.Gas.ArchDec" with that displayName.
    /// Both values are inserted verbatim, so they must already be valid inside a double-quoted
    /// attribute.
    /// </summary>
    public string CreateGroupStart(string pPath, string pDisplayName)
    {
      String oTemp;
      oTemp = null;
      oTemp = "<Element category=\"Group\" kind=\"Group___###PATH###\" displayName=\"###DISPLAY_NAME###\">\r\n";
      oTemp = oTemp.Replace("###PATH###", pPath);
      oTemp = oTemp.Replace("###DISPLAY_NAME###", pDisplayName);

      string sTempRet;
      sTempRet = oTemp;

      return sTempRet;
    }

    /// <summary>
    /// Fills one self-contained item template. The kind is "DriverItem___" + pPath + "." + pName,
    /// so path "AllVariables.Gas.Current.Pipe_2" and name "Pa" give
    /// "DriverItem___AllVariables.Gas.Current.Pipe_2.Pa". The two int flags become "true" for any
    /// nonzero value and "false" for 0. pSysValueType is copied into the data-type default as
    /// given, for example "System.Single".
    /// </summary>
    public string CreateElement(string pPath, string pName, string pDisplayName, int isArchive, int IsWriteable, string pSysValueType)
    {
      String oTemp;
      oTemp = null;
      oTemp = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###NAME###\" displayName=\"###DISPLAY_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t     <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t       <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t     </Property>\r\n\t\t\t\t\t\t <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"###IS_WRITABLE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t       <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t     </Property>\r\n\t\t\t\t\t     <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t       <Type valueType=\"System.String\" />\r\n\t\t\t\t\t     </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";

      // The placeholders are replaced one after another on the growing string, and each Replace
      // changes every occurrence of its marker.
      oTemp = oTemp.Replace("###PATH###", pPath);
      oTemp = oTemp.Replace("###NAME###", pName);
      oTemp = oTemp.Replace("###DISPLAY_NAME###", pDisplayName);
      // isArchive 1, 5 or -1 all yield "true"; only 0 yields "false".
      if (isArchive != 0)
      {
        oTemp = oTemp.Replace("###IS_ARCH###", "true");
      }
      else
      {
        oTemp = oTemp.Replace("###IS_ARCH###", "false");
      }

      // The same nonzero rule applies to IsWriteable, though every caller in this class passes 0.
      if (IsWriteable != 0)
      {
        oTemp = oTemp.Replace("###IS_WRITABLE###", "true");
      }
      else
      {
        oTemp = oTemp.Replace("###IS_WRITABLE###", "false");
      }

      // The value type is inserted last and verbatim, so the caller's string is exactly what
      // appears in the defaultValue attribute.
      oTemp = oTemp.Replace("###SYS_VALUE_TYPE###", pSysValueType);

      string sTempRet;
      sTempRet = oTemp;

      return sTempRet;
    }

    #endregion

  }
}
