/*
 * Fills one property of a mapped object from a directory SearchResult. Properties without a
 * DirectoryPropertyAttribute are left untouched. A property whose attribute is exactly an
 * EntryCollectionPropertyAttribute receives the whole result, mapped to the property's own type.
 * logonHours is skipped, and every other marked property goes to the base mapper together with its
 * attribute.
 */
using System.DirectoryServices;
using System.Reflection;
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.Extensions;

namespace DalsaTra.ActiveDirectory.Utils
{
    public class ResultMapper : DalsaTra.Utils.ResultMapper
    {
		protected override void MapProperty(object mappedObject, PropertyInfo property, SearchResult result)
        {
            #region Map Relationship Property
            var propAttrib = property.GetAttribute<DirectoryPropertyAttribute>();
            if (propAttrib != null)
            {
                if (propAttrib.GetType().IsEquivalentTo(typeof(EntryCollectionPropertyAttribute)))
                {
                    var data = Map(property.PropertyType, result);
                    property.SetValue(mappedObject, data, null);
                    return;
                } 
                else if(propAttrib.Name != "logonHours")
                {
                    base.MapProperty(mappedObject, property, propAttrib, result);
                }
            }

            #endregion
        }
    }
}
