/*
 * Gives typed access to one constants file read through InteropConst: construct it with the file
 * path, call ReadCabAndPratien to load the data, then read Cabinet (the loaded ParamCommun) and
 * Praticiens (the loaded ParamCabinet list). Either property returns null while the reader has no
 * Const loaded.
 */
using InteropOW_C;
using System.Collections.Generic;

namespace Business.Data
{
    public class ConstModel1
    {
        protected InteropConst _constW = null;

        public ConstModel1(string fileFullPath)
        {
            _constW = new InteropConst(fileFullPath);
        }

        public bool ReadCabAndPratien()
        {
            return _constW.ReadConstData();
        }

        // Cabinet param.
        public FicheCabinet_M Cabinet
        {
            get
            {
                if (_constW != null && _constW.Const != null)
                    return _constW.Const.ParamCommun;
                else
                    return null;
            }
        }

        // Liste des paramétres utilisateurs
        public List<Praticiens_M> Praticiens
        {
            get
            {
                if (_constW != null && _constW.Const != null)
                    return _constW.Const.ParamCabinet;
                else
                    return null;
            }
        }
    }
}
