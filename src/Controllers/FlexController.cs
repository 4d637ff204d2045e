/*
 * Returns records converted to FlexObject arrays instead of typed JSON, using the request's
 * PathBase as the context path that replaces cp_ markers. ReadFlex converts one record after
 * PostRead. ListFlex converts a page and reports the repository total separately.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using WindnTrees.CRUDS.Repository.Core;
using WindnTrees.ICRUDS.Standard;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using WindnTrees.Abstraction.Core.Results;

namespace WindnTrees.Abstraction.Core.Controllers
{
    public class FlexController<T> : MultipartFormController<T> where T : class
    {
        public FlexController() : base()
        {
            this.m_DBContext = GetDBContext();
            this.m_EntityRepository = GetRepository();        
        }

        public virtual JsonResult ReadFlex(String id)
        {
            try
            {
                // A null record makes constructFlexObject throw, which the catch turns into an
                // error envelope with null content.
                var contentObject = GetRepository().Read(id);
                contentObject = PostRead(contentObject);
                return GetObjectResult(WindnTrees.Abstraction.Core.Results.FlexObject.constructFlexObject(contentObject, this.Request.PathBase.Value), null);
            }
            catch (Exception ex)
            {
                return GetObjectResultWithException(null, "", ex.Message);
            }
        }

        [HttpGet]
        public virtual JsonResult ListFlex([FromQuery] WebInput webInput)
        {
            try
            {
                int total = GetRepository().ListTotal(new SearchInput(webInput));
                List<T> listRecords = GetRepository().List(new SearchInput(webInput));

                // The key, evaluator and result header slots are passed empty; records whose
                // conversion yields null are left out, so the list can hold fewer items than total
                // counts.
                return GetFlexObjectResult(WindnTrees.Abstraction.Core.Results.FlexObject.constructFlexList(listRecords.ToArray(), this.Request.PathBase.Value, "", "", ""), total, null);
            }
            catch (Exception ex)
            {
                return GetObjectResultWithException(null, "", ex.Message);
            }
        }
    }
}
