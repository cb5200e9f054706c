/*
 * Maps a model type, or its name, to a BTRBaseModel accessor. It also turns native rows into
 * objects of a class built at runtime, whose properties mirror the row's public fields, and turns
 * those objects back into native rows. The static All reads every row in index order into such
 * objects. BtrvRecordDataAccessor keeps one accessor with both the native and the generated types
 * and offers read, update and delete. Each of its calls opens the file and closes it in a finally
 * block. Before an update or delete, the generated object's properties are copied into a new
 * native row.
 */
using Business.Data.BTR;
using InteropOW_C;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;

namespace Business.Data.Helpers
{
    public static class BtrvRecordsFactory
    {
        /// <summary>
        /// Unknown can be parsed from a name, but CreateDataAccessor returns null for it, as it
        /// does for any value without a case.
        /// </summary>
        public enum BtrvModelType
        {
            Unknown = 0,
            Patients = 1,
            Clients = 2,
            ClieIndx = 3,

        };

        /// <summary>
        /// Each known value gets a new model with no connection yet: Clients gives a
        /// PatientBaseModel, ClieIndx a PatientIndexBaseModel, Patients a PatientBTRModel. The
        /// caller must still set the connection path.
        /// </summary>
        public static BTRBaseModel CreateDataAccessor(BtrvModelType type )
        {
            BTRBaseModel recordModel = null;
            switch (type)
            {
                case BtrvModelType.Clients:
                    recordModel = new PatientBaseModel();
                    break;

                case BtrvModelType.ClieIndx:
                    recordModel = new PatientIndexBaseModel();
                    break;

                case BtrvModelType.Patients:
                    recordModel = new PatientBTRModel();
                    break;

                default:
                    return null;

            }

            return recordModel;
        }
        public static BTRBaseModel CreateDataAccessor(string name, string dataLocation, string fileName)
        {
            BTRBaseModel recordModel = null;
            BtrvModelType type = BtrvModelType.Unknown;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so both
            // "Clients" and "2" give Clients. A name that does not parse returns null.
            if (Enum.TryParse<BtrvModelType>( name , out type ))
            {
                recordModel = CreateDataAccessor(type);
                if (recordModel != null)
                {
                    // A null file name becomes empty, so Path.Combine yields just dataLocation;
                    // for example, ("C:\\data", null) connects to "C:\\data".
                    if (fileName == null)
                        fileName = "";

                    fileName = Path.Combine(dataLocation, fileName);
                    recordModel.SetConnectionPath(fileName);
                }
            }

            return recordModel;
        }

        /// <summary>
        /// Each call defines a new run-only dynamic assembly containing a public class named
        /// BtrvRecordClass. The class has one read/write property per public instance field of
        /// record, with the same name and type, backed by a private field prefixed with an
        /// underscore. Two calls therefore give two distinct types, even for the same record.
        /// </summary>
        public static Type CreateRecordType(object record)
        {
            FieldInfo[] fields = record.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy );

            AppDomain myDomain = AppDomain.CurrentDomain;
            AssemblyName myAsmName = new AssemblyName();
            myAsmName.Name = "AutoBtrv";
            AssemblyBuilder myAsmBuilder = myDomain.DefineDynamicAssembly(myAsmName, AssemblyBuilderAccess.Run);
            ModuleBuilder myModBuilder = myAsmBuilder.DefineDynamicModule("AutoBtrvRecord");
            TypeBuilder myTypeBuilder = myModBuilder.DefineType("BtrvRecordClass", System.Reflection.TypeAttributes.Public);

            foreach (FieldInfo info in fields)
            {
                PropertyBuilder property = myTypeBuilder.DefineProperty(info.Name, PropertyAttributes.HasDefault, info.FieldType, null);
                FieldBuilder fieldbuilder = myTypeBuilder.DefineField("_" + info.Name, info.FieldType, FieldAttributes.Private);

                // FamANDAssem | Family (2 | 4) together form the Public bits (6), so the accessors are
                // public. Callers reach them only through reflection binding.
                MethodBuilder methodGetter = myTypeBuilder.DefineMethod("get_" + info.Name,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName, info.FieldType, Type.EmptyTypes);
                // The getter loads the instance and returns its backing field.
                ILGenerator getterIL = methodGetter.GetILGenerator();
                getterIL.Emit(OpCodes.Ldarg_0);
                getterIL.Emit(OpCodes.Ldfld, fieldbuilder);
                getterIL.Emit(System.Reflection.Emit.OpCodes.Ret);

                MethodBuilder methodSetter = myTypeBuilder.DefineMethod("set_" + info.Name,
                    MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, new Type[] { info.FieldType });
                ILGenerator setterIL = methodSetter.GetILGenerator();
                // Both labels are marked but no branch targets them, so the setter just stores
                // argument 1 into the backing field of argument 0 and returns.
                Label m_label2 = setterIL.DefineLabel();
                Label m_label3 = setterIL.DefineLabel();
                setterIL.MarkLabel(m_label2);
                setterIL.Emit(OpCodes.Ldarg_0);
                setterIL.Emit(OpCodes.Ldarg_1);
                setterIL.Emit(OpCodes.Stfld, fieldbuilder);
                setterIL.Emit(OpCodes.Nop);
                setterIL.MarkLabel(m_label3);
                setterIL.Emit(OpCodes.Ret);

                property.SetGetMethod(methodGetter);
                property.SetSetMethod(methodSetter);
            }

            // CreateType completes the definition; the resulting type has only the default
            // parameterless constructor, which CreateRecord uses.
            return myTypeBuilder.CreateType();
        }
     
        /// <summary>
        /// Creates an instance of the generated type and copies each public field of btrv into the
        /// property of the same name. recordType must therefore come from CreateRecordType on a row
        /// of the same native type; a field with no matching property makes InvokeMember throw.
        /// </summary>
        public static object CreateRecord(Type recordType, object btrv)
        {
            object record = Activator.CreateInstance(recordType, null, null);

            FieldInfo[] btrvfields = btrv.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (FieldInfo info in btrvfields)
            {
                recordType.InvokeMember(info.Name,
                     BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty,
                     null, record, new object[] { info.GetValue(btrv) });
            }
            return record;
        }

        /// <summary>
        /// Reverses CreateRecord: builds a new btrvType instance through its parameterless
        /// constructor and writes each public property of record into the public field of the same
        /// name. A property with no matching field makes InvokeMember throw.
        /// </summary>
        public static object CreateFromRecord(Type btrvType, object record)
        {
            object btrv = Activator.CreateInstance(btrvType, null, null);

            PropertyInfo[] btrvProperties = record.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (PropertyInfo info in btrvProperties )
            {
                btrvType.InvokeMember(info.Name,
                     BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.SetField,
                     null, btrv, new object[] { info.GetValue(record) });
            }
            return btrv;
        }

        /// <summary>
        /// Returns one generated-class object per row that reads back ALL_RIGHT, filtered by match
        /// when one is given. Because that class exists only at runtime and derives directly from
        /// object, the cast succeeds only when T is object or dynamic. Returns null when Open fails
        /// or anything throws. The finally block closes the model in every case, including a failed
        /// open.
        /// </summary>
        public static List<T> All<T>(BTRBaseModel model, Predicate<T> match = null)
        {
            List<T> records = null;

            try
            {
                if ( model.Open() == StatusBtr.ALL_RIGHT )
                {
                    records = new List<T>();
                    int NumberOfRecords = model.NumberOfRecords;
                    object index = null;
                    Type recordType = null;
                    for (int i = 0; i < NumberOfRecords; i++)
                    {
                        // index carries the position from one call to the next. A step that does
                        // not return ALL_RIGHT is skipped, so the list can hold fewer than
                        // NumberOfRecords rows.
                        StatusBtr returnFromBtr = model.NextIndexRecord(ref index);
                        if (returnFromBtr == StatusBtr.ALL_RIGHT)
                        {
                            object row = model.GetBTRVRow(index);
                            // The class is built once from the first row and reused for the rest,
                            // so the rows share one generated type rather than getting a new
                            // dynamic assembly each.
                            if (recordType == null)
                                recordType = BtrvRecordsFactory.CreateRecordType(row);

                            records.Add((T)BtrvRecordsFactory.CreateRecord(recordType, row));
                        }
                    }

                    // Filtering runs after every row has been converted; an empty list is returned
                    // unfiltered.
                    if (match != null && records.Count > 0)
                        records = records.FindAll(match);


                    return records;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                model.Close();
            }

            return null;
        }
    }

    /// <summary>
    /// _internalRecordType is the native row type, needed to rebuild rows for update and delete;
    /// _recordType is the generated class handed to callers. Both come from the model's Record at
    /// construction, or otherwise from the first row that Get reads.
    /// </summary>
    public class BtrvRecordDataAccessor
    {
        public string DataPath { get; private set; }
        private Type _recordType;
        private Type _internalRecordType;
        private BTRBaseModel _dataAcess = null;

        /// <summary>
        /// Here fileName is used as the whole connection path, and DataPath stores the same value.
        /// </summary>
        public BtrvRecordDataAccessor( BtrvRecordsFactory.BtrvModelType type, string fileName)
        {
            DataPath = fileName;

            _dataAcess = BtrvRecordsFactory.CreateDataAccessor( type );
            _dataAcess.SetConnectionPath(fileName);

            if (_dataAcess.Record != null)
            {
                _internalRecordType = _dataAcess.Record?.GetType();
                _recordType = BtrvRecordsFactory.CreateRecordType(_dataAcess.Record);
            }
        }

        /// <summary>
        /// Here the factory combines location and fileName into the connection path, while DataPath
        /// keeps fileName alone.
        /// </summary>
        public BtrvRecordDataAccessor(string name, string location, string fileName)
        {
            DataPath = fileName;

            _dataAcess = BtrvRecordsFactory.CreateDataAccessor(name, location, fileName );
            if (_dataAcess.Record != null)
            {
                _internalRecordType = _dataAcess.Record?.GetType();
                _recordType = BtrvRecordsFactory.CreateRecordType(_dataAcess.Record);
            }
        }

        /// <summary>
        /// Collects rows like the static All, but through GetAsync. Because GetAsync wraps a
        /// synchronous Get, every row is read during the loop, and the awaits below only collect
        /// finished results in index order. Returns null on a failed open or any exception; the
        /// file is closed in the finally block after the awaits.
        /// </summary>
        public async Task<List<T>> All<T>(Predicate<T> match = null)
        {
            try
            {
                if (_dataAcess.Open() == StatusBtr.ALL_RIGHT)
                {
                    List<T> records = new List<T>();

                    List<Task<object>> tasks = new List<Task<object>>();
                    int NumberOfRecords = _dataAcess.NumberOfRecords;
                    object index = null;

                    for (int i = 0; i < NumberOfRecords; i++)
                    {
                        StatusBtr returnFromBtr = _dataAcess.NextIndexRecord(ref index);
                        if (returnFromBtr == StatusBtr.ALL_RIGHT)
                        {
                            tasks.Add(GetAsync(index));
                        }
                    }
                    foreach (Task<object> t in tasks)
                    {
                        records.Add( (T)await t);
                    }

                    if (match != null && records.Count > 0)
                        records = records.FindAll(match);


                    return records;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception )
            {
            }
            finally
            {
                _dataAcess.Close();
            }

            return null;
        }

        /// <summary>
        /// Opens the file, reads the row for key as a generated-class object and closes the file
        /// again. Returns null when the open fails or the read throws.
        /// </summary>
        public async Task<object> GetRecord(object key)
        {
            try
            {
                if (_dataAcess.Open() == StatusBtr.ALL_RIGHT)
                {
                    return await GetAsync( key );
                }
            }
            catch (System.Exception )
            {
            }
            finally
            {
                _dataAcess.Close();
            }

            return null;
        }

        private async Task<object> GetAsync(object key)
        {
            return await Task.FromResult(Get(key));
        }

        /// <summary>
        /// Sets either type on first use when the model had no Record at construction, so later
        /// updates can rebuild native rows.
        /// </summary>
        private object Get(object key)
        {
            object row = _dataAcess.GetBTRVRow(key);
            if (_internalRecordType == null)
                _internalRecordType = row.GetType();

            if (_recordType == null)
                _recordType = BtrvRecordsFactory.CreateRecordType(row);

            return BtrvRecordsFactory.CreateRecord(_recordType, row);
        }

        /// <summary>
        /// Converts each record into a new native row and updates it, returning one flag per record
        /// in input order, since Task.WhenAll keeps the order of its tasks. A failed open is
        /// logged; both that case and any exception return a one-element array holding false.
        /// </summary>
        public async Task< bool[] > Update<T>( List<T> records )
        {
            try
            {
                StatusBtr openStatus = _dataAcess.Open();
                if (openStatus == StatusBtr.ALL_RIGHT)
                {
                    List<Task<bool>> tasks = new List<Task<bool>>();
                    foreach (T rec in records)
                    {
                        // Requires _internalRecordType. If it was never set, CreateInstance
                        // receives null and throws, and the call ends with the single-false
                        // result.
                        object o = BtrvRecordsFactory.CreateFromRecord(_internalRecordType, rec);
                        tasks.Add( UpdateAsync( o ) );
                    }
                    return await Task.WhenAll(tasks);
                }
                else
                {
                    OnlineLog.Error(String.Format("BTRV unexpected return status: {0} - trying to open file type {1}.", openStatus.ToString(), _dataAcess.ConnectionPath) );
                }
            }
            catch (System.Exception)
            {

            }
            finally
            {
                _dataAcess.Close();
            }

            return new bool[1]  { false } ;
        }

        public async Task<bool> UpdateRecord( object record )
        {
            try
            {
                if (_dataAcess.Open() == StatusBtr.ALL_RIGHT)
                {
                        object o = BtrvRecordsFactory.CreateFromRecord(_internalRecordType, record);
                        return await UpdateAsync( o );
                }
            }
            catch (System.Exception)
            {

            }
            finally
            {
                _dataAcess.Close();
            }

            return false ;
        }

        private async Task<bool> UpdateAsync(object o)
        {
            // Task.FromResult takes the value of Update, which has already run, so updates happen
            // one after another in list order.
            return await Task.FromResult(Update(o ));
        }

        private bool Update(object o)
        {
            return _dataAcess.UpdateBTRVRow(o);
        }

        /// <summary>
        /// Follows the same flow as Update&lt;T&gt; but calls DeleteRow: one flag per record in
        /// input order, or a single false after a logged failed open or an exception.
        /// </summary>
        public async Task<bool[]> Delete<T>(List<T> records)
        {
            try
            {
                StatusBtr openStatus = _dataAcess.Open();
                if (openStatus == StatusBtr.ALL_RIGHT)
                {
                    List<Task<bool>> tasks = new List<Task<bool>>();
                    foreach (T rec in records)
                    {
                        object o = BtrvRecordsFactory.CreateFromRecord(_internalRecordType, rec);
                        tasks.Add(DeleteAsync(o));
                    }
                    return await Task.WhenAll(tasks);
                }
                else
                {
                    OnlineLog.Error(String.Format("BTRV unexpected return status: {0} - trying to open file type {1}.", openStatus.ToString(), _dataAcess.ConnectionPath));
                }
            }
            catch (System.Exception)
            {

            }
            finally
            {
                _dataAcess.Close();
            }

            return new bool[1] { false };
        }

        private async Task<bool> DeleteAsync(object o)
        {
            // As in UpdateAsync, the delete finishes synchronously before the task is created.
            return await Task.FromResult(Delete(o));
        }

        private bool Delete(object o)
        {
            return _dataAcess.DeleteRow(o);
        }

    }
}
