using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Marks the string id that is filled with a Snowflake id on insert when empty
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SnowflakeAttribute : Attribute
    {
    }
}
