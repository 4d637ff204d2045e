/*
 * Typed versions of BasicController's envelope helpers, so responses for entity T carry content or
 * contents of that type; the CRUD controllers derive from it.
 */
using System;
using System.Collections.Generic;
using WindnTrees.Abstraction.Core.Results;
using WindnTrees.ICRUDS.Standard;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace WindnTrees.Abstraction.Core.Controllers
{
    public class ContentController<T> : BasicController
    {
        public ContentController() : base()
        {
        }

        /// <summary>
        /// Content is T with an optional error list; with ReferenceLoopHandling.Ignore, properties
        /// that point back to an object already being written are dropped.
        /// </summary>
        protected virtual JsonResult GetContentObjectResult(T objectResult, List<ErrorObject> errors)
        {
            ResultObject<T> result = new ResultObject<T>(objectResult, errors);
            return Json(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// Always carries exactly one error; CRUDController passes null content and the field name
        /// exception.
        /// </summary>
        protected virtual JsonResult GetContentObjectResultWithException(T objectResult, String field, String exceptionMessage)
        {
            List<ErrorObject> errors = new List<ErrorObject>();
            errors.Add(new ErrorObject(field, exceptionMessage));
            ResultObject<T> result = new ResultObject<T>(objectResult, errors);
            return Json(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });

        }

        /// <summary>
        /// total is the full match count reported beside the page, so it can exceed list.Count; it
        /// defaults to 0 and errors to null.
        /// </summary>
        protected virtual JsonResult GetContentListResult(List<T> list, long total = 0, List<ErrorObject>errors = null)
        {
            ResultList<T> resultList = new ResultList<T>() { contents = list, total = total, errors = errors };
            return Json(resultList, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// Used when listing fails: contents may be null and the single error carries field and
        /// message.
        /// </summary>
        protected virtual JsonResult GetContentListResultWithException(List<T> listRecords, long total = 0, String field = "", String message = "")
        {

            List<ErrorObject> errors = new List<ErrorObject>();
            errors.Add(new ErrorObject(field, message));

            ResultList<T> resultList = new ResultList<T>() { contents = listRecords, total = total, errors = errors };
            return Json(resultList, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }
    }
}
