/*
 * Finds every class mapped to a FreeSql table in the assembly whose name equals the given
 * namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FreeSql.DataAnnotations;

namespace telviRo.Common.Helper
{
    public static class EntityHelper
    {
        /// <summary>
        /// 命名空间(同名程序集)下所有映射到数据表的实体
        /// </summary>
        public static List<Type> GetAllEntityTypes(string nameSpace)
        {
            // Assembly.Load throws when no assembly has that name. The Namespace check is exact,
            // so classes in child namespaces are left out.
            return Assembly.Load(nameSpace).GetTypes()
                .Where(t => t.IsClass && t.Namespace == nameSpace && t.GetCustomAttribute<TableAttribute>() != null)
                .ToList();
        }
    }
}
