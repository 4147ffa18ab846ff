using System.Data;

namespace edicenter
{
    // The typed DataSets the report pages fill and hand to their .rdlc files, each holding the
    // table its page fills by name; the columns come from the query.
    public class DataSetForecast : DataSet
    {
        public DataSetForecast()
        {
            DataSetName = "DataSetForecast";
            Tables.Add("DataTableForecast");
        }
    }

    public class DataSetFirm : DataSet
    {
        public DataSetFirm()
        {
            DataSetName = "DataSetFirm";
            Tables.Add("DataTableFirm");
        }
    }

    public class DataSetVenderFirm : DataSet
    {
        public DataSetVenderFirm()
        {
            DataSetName = "DataSetVenderFirm";
            Tables.Add("DataTableVFirm");
        }
    }

    public class DataSetVenderInvoice : DataSet
    {
        public DataSetVenderInvoice()
        {
            DataSetName = "DataSetVenderInvoice";
            Tables.Add("DataTableVInvoice");
        }
    }
}

// Imported by plan_buyer_home, which uses nothing from it.
namespace Function_Class
{
}
