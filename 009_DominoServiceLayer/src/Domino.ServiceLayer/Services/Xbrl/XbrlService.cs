using AutoMapper;
using Domino.FileIO.Excel;
using Domino.FileStorage.Storage;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public class XbrlService : IXbrlService
    {
        #region Fields

        private readonly IMapper mapper;
        private readonly ISimpleFileStorage simpleFileStorage;
        private readonly IExcelReader excelReader;

        #endregion

        #region Constructor
        public XbrlService(IMapper mapper, ISimpleFileStorage simpleFileStorage, IExcelReader excelReader)
        {
            this.mapper = mapper;
            this.simpleFileStorage = simpleFileStorage;
            this.excelReader = excelReader;
        }
        #endregion
    }
}
