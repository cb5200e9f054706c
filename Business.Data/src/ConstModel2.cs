/*
 * Follows the same read-then-query order as ConstModel1, but over InteropConst2, whose
 * ParamCabinet holds CabIdent_M entries instead of Praticiens_M. Call ReadCabAndPratien before
 * reading Cabinet or Praticiens. Both properties return null while the reader's Const is null.
 */
using InteropOW_C;
using System.Collections.Generic;

namespace Business.Data
{
    public class ConstModel2
    {
        protected InteropConst2 _constW = null;

        public ConstModel2(string fileFullPath)
        {
            _constW = new InteropConst2(fileFullPath);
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
        public List<CabIdent_M> Praticiens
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
