/*
 * Adds a paged list action to CRUDController: the total and the page both come from the repository
 * given a SearchInput built from the same WebInput, and PostList may reshape the page before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using WindnTrees.Abstraction.Core.Results;
using WindnTrees.CRUDS.Repository.Core;
using WindnTrees.ICRUDS.Standard;
using Microsoft.AspNetCore.Mvc;

namespace WindnTrees.Abstraction.Core.Controllers
{
    public class CRUDLController<T> : CRUDController<T> where T : class
    {
        /// <summary>
        /// Calls the virtual getters again after CRUDController's constructor already did, so an
        /// override that builds a new object runs once per constructor level.
        /// </summary>
        public CRUDLController() : base()
        {
            this.m_DBContext = GetDBContext();
            this.m_EntityRepository = GetRepository();
        }

        [HttpPost]
        public virtual JsonResult List([FromBody] WebInput webInput)
        {
            try
            {
                int total = GetRepository().ListTotal(new SearchInput(webInput));
                List<T> listRecords = GetRepository().List(new SearchInput(webInput));
                listRecords = PostList(listRecords);
               
                return GetContentListResult(listRecords, total);
            }
            catch (Exception ex)
            {
                return GetContentListResultWithException(null, 0,  "Exception", ex.Message);
            }
        }

        protected virtual List<T> PostList( List<T> list)
        {
            return list;
        }
    }
}
