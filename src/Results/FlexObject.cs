/*
 * Builds positional object arrays from entities by reflection. An entity opts in with a public
 * parameterless GetFlex method returning a comma-separated descriptor. constructFlexObject reads
 * that descriptor and either renders one string or collects literals and member values.
 * constructFlexList puts ten header slots in front of the results for a whole list, and every
 * array is filled in order through NewItem and its shared index.
 */
using System;
using System.Reflection;

namespace WindnTrees.Abstraction.Core.Results
{
    public class FlexObject
    {
        /// <summary>
        /// Filled front to back by NewItem; slots past the last written one stay null.
        /// </summary>
        public Object[] items;
        /// <summary>
        /// Next slot NewItem writes; starts at 0, also for an array passed to the constructor, so
        /// NewItem then overwrites from the start.
        /// </summary>
        int index;

        public FlexObject() {
        }

        public FlexObject(int size) {
            this.items = new Object[size];
            this.index = 0;
        }


        public FlexObject(Object[] items)
        {
            this.items = items;
        }

        public Object[] GetItems()
        {
            return items;
        }

        public void SetItems(object[] items)
        {
            this.items = items;
        }

        /// <summary>
        /// Writing past the array's length throws IndexOutOfRangeException, and with the
        /// parameterless constructor items is null, so callers size the array first.
        /// </summary>
        public void NewItem(Object value)
        {
            this.items[index++] = value;
        }

        /// <summary>
        /// Keeps the current length but drops every item and rewinds the index.
        /// </summary>
        public void Clear()
        {
            items = new Object[items.Length];
            index = 0;
        }

        public void Clear(int size)
        {
            items = new Object[size];
            index = 0;
        }

        /// <summary>
        /// Looks up a public instance field, then a public property, then a public method named Get
        /// plus the name invoked with no arguments, and returns the first value found; returns null
        /// both when nothing matches and when the value is null.
        /// </summary>
        public static object fieldEvaluator(Object obj, string field)
        {
            FieldInfo f;
            f = obj.GetType().GetField(field);
            if (f != null)
            {
                return f.GetValue(obj);
            }
            else
            {
                PropertyInfo p;
                p = obj.GetType().GetProperty(field);
                if (p != null)
                {
                    return p.GetValue(obj);
                }
                else
                {
                    MemberInfo m;
                    m = obj.GetType().GetMethod("Get" + field);
                    if (m != null)
                    {
                        return obj.GetType().InvokeMember("Get" + field,
                     BindingFlags.InvokeMethod, null, obj, null);
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns null unless obj has a public GetFlex method returning a string with at least
        /// eleven comma-separated parts. Slots 0 to 3 hold the key, evaluator, result kind and
        /// nullable, and slots 10 onward name members. For object-output and function-output the
        /// result stays null.
        /// </summary>
        public static FlexObject constructFlexObject(Object obj, string contextPath)
        {
            FlexObject flexObject = null;
            if (contextPath == null)
                contextPath = "";
            MemberInfo m;
            m = obj.GetType().GetMethod("GetFlex");
            if (m != null)
            {
                String flexDesc = (String)obj.GetType().InvokeMember("GetFlex",
           BindingFlags.InvokeMethod, null, obj, null);
                if (flexDesc != null)
                {
                    String[] desc = flexDesc.Split(',');
                    if (desc != null)
                    {
                        if (desc.Length > 10)
                        {
                            String key = desc[0];
                            String evaluator = desc[1];
                            String result = desc[2];
                            String nullable = desc[3];

                            if (result.Equals("object-output") || result.Equals("function-output"))
                            {
                            }
                            else if (result.Equals("html-output") || result.Equals("string-output") || result.Equals("text-output"))
                            {
                                flexObject = new FlexObject(1);
                                // A field prefix means the rest names a member whose string value
                                // becomes the template; if that member is missing or null, the
                                // bare name itself is used.
                                if (evaluator.StartsWith("field"))
                                {
                                    evaluator = evaluator.Substring(5, evaluator.Length - 5);
                                    var objectValue = FlexObject.fieldEvaluator(obj, evaluator);
                                    if (objectValue != null)
                                    {
                                        evaluator = objectValue.ToString();
                                    }
                                }

                                // Example: template cp_/item/a10_ with context path /app and
                                // desc[10] naming Id = 5 becomes /app/item/5.
                                evaluator = evaluator.Replace("cp_", contextPath);
                                for (int i = 10; i < desc.Length; i++)
                                {
                                    var objectValue = FlexObject.fieldEvaluator(obj, desc[i]);
                                    if (objectValue != null)
                                    {
                                        evaluator = evaluator.Replace("a" + i.ToString() + "_", objectValue.ToString());
                                    }
                                }

                                flexObject.NewItem(evaluator);
                            }
                            else
                            {
                                // Slots 0 to 9 are kept as literals unless they start with field,
                                // and slots 10 onward are always member names; null values are
                                // skipped, so later items shift forward and the tail of the array
                                // stays null.
                                flexObject = new FlexObject(desc.Length);
                                for (int i = 0; i < desc.Length; i++)
                                {
                                    if (i < 10)
                                    {
                                        if (desc[i].StartsWith("field"))
                                        {
                                            var objectValue = FlexObject.fieldEvaluator(obj, desc[i].Substring(5, desc[i].Length - 5));
                                            if (objectValue != null)
                                            {
                                                flexObject.NewItem(objectValue);
                                            }
                                        }
                                        else
                                        {
                                            flexObject.NewItem(desc[i]);
                                        }
                                    }
                                    else
                                    {
                                        var objectValue = FlexObject.fieldEvaluator(obj, desc[i]);
                                        if (objectValue != null)
                                        {
                                            flexObject.NewItem(objectValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return flexObject;
        }

        /// <summary>
        /// Slots 0 to 9 form a header (key, evaluator, result, the literal object, then empties)
        /// and each object's FlexObject follows; objects giving null are skipped. Example: three
        /// objects make a 13-slot array with up to three items after the header.
        /// </summary>
        public static FlexObject constructFlexList(Object[] objectsList, string contextPath, object key, string evaluator, string result)
        {
            FlexObject flexObject = new FlexObject(objectsList.Length + 10);
            flexObject.NewItem(key);
            flexObject.NewItem(evaluator);
            flexObject.NewItem(result);
            flexObject.NewItem("object");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");

            foreach (Object  obj in objectsList)
            {

                FlexObject flexOb = FlexObject.constructFlexObject(obj, contextPath);
                if (flexOb != null)
                {
                    flexObject.NewItem(flexOb);
                }
            }

            return flexObject;
        }

        /// <summary>
        /// Same as the other overload except that slot 4 holds totalRecords as a string.
        /// </summary>
        public static FlexObject constructFlexList(Object[] objectsList, string contextPath, object key, string evaluator, string result, long totalRecords)
        {
            FlexObject flexObject = new FlexObject(objectsList.Length + 10);
            flexObject.NewItem(key);
            flexObject.NewItem(evaluator);
            flexObject.NewItem(result);
            flexObject.NewItem("object");
            flexObject.NewItem(totalRecords.ToString());
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");
            flexObject.NewItem("");

            foreach (Object obj in objectsList)
            {

                FlexObject flexOb = FlexObject.constructFlexObject(obj, contextPath);
                if (flexOb != null)
                {
                    flexObject.NewItem(flexOb);
                }
            }

            return flexObject;
        }
    }
}
