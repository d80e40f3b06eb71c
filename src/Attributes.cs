/*
 * Declares three attribute types that only store the strings passed to their constructors. Nothing
 * here reads those values or performs a migration.
 */
using System;

public class FieldMigrationStep1Attribute : System.Attribute
{
    public string migrationMethodName;
    public string assemblyName;
    public string migrationHandlerClass;
    public string newFieldName;
    public string oldFieldName;
    /// <summary>
    /// Only migrationMethodName is set; the other four fields stay null. The second constructor
    /// does the reverse.
    /// </summary>
    public FieldMigrationStep1Attribute(string migrationMethodName)
    {
        this.migrationMethodName = migrationMethodName;
    }
    public FieldMigrationStep1Attribute(string assemblyName, string migrationHandlerClass, string oldFieldName, string newFieldName)
    {
        this.assemblyName = assemblyName;
        this.migrationHandlerClass = migrationHandlerClass;
        this.oldFieldName = oldFieldName;
        this.newFieldName = newFieldName;
    }
}
public class FieldMigrationStep2Attribute : System.Attribute
{
    public string oldFieldName;
    public FieldMigrationStep2Attribute(string oldFieldName)
    {
        this.oldFieldName = oldFieldName;
    }
}

public class FieldMigrationStep3Attribute : System.Attribute
{
    /// <summary>
    /// Carries no data, so only its presence on a member can matter.
    /// </summary>
    public FieldMigrationStep3Attribute()
    {
    }
}
