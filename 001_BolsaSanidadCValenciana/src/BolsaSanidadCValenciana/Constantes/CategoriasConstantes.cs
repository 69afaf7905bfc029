/*
 * Maps four-digit staff category codes to their descriptions through two parallel tables, one with
 * the current wording and one with the older wording. It also turns a description back into its
 * code by scanning either table. Both tables are rebuilt from scratch on each call, so no state is
 * shared between calls, and the reverse lookups call the table methods and walk every entry. Many
 * codes appear in both tables with different text, so the same code can be reached from either
 * wording, and the caller picks the lookup that matches the wording it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BolsaSanidadCValenciana.Constantes
{
    /// <summary>
    /// Static holder with no fields: every member works only from the literal tables below, so
    /// changing the categories means editing those literals.
    /// </summary>
    public static class CategoriasConstantes
    {
        /// <summary>
        /// Returns the older wording of each category, keyed by code. The keys overlap the current
        /// table but the text differs. For example, "0275" is AUXILIAR DE ENFERMERIA here and
        /// TÉCNICO/A EN CUIDADOS AUXILIARES DE ENFERMERÍA in Get, and "0001" is ANALISTA DE
        /// APLICACIONES here and INGENIERO DE APLICACIONES Y SISTEMAS there. This overlap is what
        /// lets GetCodByOldDesc resolve an old name to a code that Get describes with the new name.
        /// </summary>
        public static IDictionary<string, string> GetOldDescriptions()
        {
            // A fresh dictionary is built on each call, so a caller that adds or removes entries
            // changes only its own copy. Keys must stay unique: the collection initializer calls
            // Add, and a repeated key throws ArgumentException on every call at run time rather
            // than failing at compile time. Values are later matched by exact text after
            // upper-casing, so spacing and accents are part of the match, including the double
            // space in CATEGORIA NO OFERTADA EN  BTT.
            return new Dictionary<string, string>() {
                { "0087" , "ADMINISTRATIVO"},
                { "0001" , "ANALISTA DE APLICACIONES"},
                { "0002" , "ANALISTA-PROGRAMADOR"},
                { "0057" , "ASISTENTE/TRABAJADOR SOCIAL"},
                { "0011" , "AUXILIAR ADMINISTRATIVO"},
                { "0275" , "AUXILIAR DE ENFERMERIA"},
                { "1057" , "AUXILIAR DE FARMACIA"},
                { "0003" , "CALEFACTOR"},
                { "9999" , "CATEGORIA NO INCLUIDA EN BOLSA"},
                { "9000" , "CATEGORIA NO OFERTADA EN  BTT"},
                { "0277" , "CELADOR"},
                { "0250" , "COCINERO"},
                { "0415" , "CONDUCTOR BTP"},
                { "2002" , "CONDUCTOR CAMILLERO SAMU"},
                { "0260" , "CONDUCTOR D sin limitacion radio accion"},
                { "1052" , "DIETISTA-NUTRICIONISTA"},
                { "0323" , "ELECTRICISTA"},
                { "0247" , "EMPLEADO DE LAVANDERIA"},
                { "1051" , "ENFERMERIA DEL TRABAJO"},
                { "1050" , "ENFERMERIA FAMILIAR Y COMUNITARIA"},
                { "0285" , "ENFERMERO"},
                { "3000" , "ENFERMERO DE EMPRESA"},
                { "3001" , "ENFERMERO DE SALUD MENTAL"},
                { "2000" , "ENFERMERO SAMU"},
                { "3100" , "ENFERMERO SUBINSPECTOR"},
                { "0443" , "F. ESP. ALERGOLOGIA"},
                { "0317" , "F. ESP. ANALISIS CLINICOS"},
                { "0364" , "F. ESP. ANATOMIA PATOLOGICA"},
                { "0371" , "F. ESP. ANESTESIOLOGIA / REANIMACION"},
                { "0459" , "F. ESP. ANGIOLOGIA Y CIRUGIA VASCULAR"},
                { "0306" , "F. ESP. APARATO DIGESTIVO / MEDICINA DIGESTIVA"},
                { "0037" , "F. ESP. BIOQUIMICA CLINICA"},
                { "0308" , "F. ESP. CARDIOLOGÍA"},
                { "0450" , "F. ESP. CIRUGIA CARDIOVASCULAR"},
                { "0370" , "F. ESP. CIRUGIA GENERAL Y DEL APARATO DIGESTIVO"},
                { "0451" , "F. ESP. CIRUGIA MAXILOFACIAL"},
                { "0449" , "F. ESP. CIRUGIA PEDIATRICA"},
                { "0473" , "F. ESP. CIRUGIA PLASTICA Y REPARADORA"},
                { "0486" , "F. ESP. CIRUGIA TORACICA"},
                { "0310" , "F. ESP. DERMATOLOGIA M-Q Y VENEREOLOGIA"},
                { "0305" , "F. ESP. ENDOCRINOLOGIA Y NUTRICION"},
                { "0362" , "F. ESP. FARMACIA HOSPITALARIA"},
                { "0350" , "F. ESP. FARMACOLOGIA CLINICA"},
                { "0460" , "F. ESP. GERIATRIA"},
                { "0463" , "F. ESP. HEMATOLOGIA Y HEMOTERAPIA"},
                { "0259" , "F. ESP. INMUNOLOGIA"},
                { "0368" , "F. ESP. MEDICINA INTENSIVA"},
                { "0302" , "F. ESP. MEDICINA INTERNA"},
                { "0476" , "F. ESP. MEDICINA NUCLEAR"},
                { "0363" , "F. ESP. MEDICINA PREVENTIVA Y SALUD PUBLICA"},
                { "0366" , "F. ESP. MICROBIOLOGIA Y PARASITOLOGIA"},
                { "0444" , "F. ESP. NEFROLOGIA"},
                { "0307" , "F. ESP. NEUMOLOGIA"},
                { "0452" , "F. ESP. NEUROCIRUGIA"},
                { "0441" , "F. ESP. NEUROFISIOLOGIA CLÍNICA"},
                { "0304" , "F. ESP. NEUROLOGIA"},
                { "0315" , "F. ESP. OBSTETRICIA / GINECOLOGIA"},
                { "0312" , "F. ESP. OFTALMOLOGIA"},
                { "0446" , "F. ESP. ONCOLOGIA MEDICA"},
                { "0457" , "F. ESP. ONCOLOGIA RADIOTERAPICA"},
                { "0313" , "F. ESP. OTORRINOLARINGOLOGIA"},
                { "0369" , "F. ESP. PEDIATRIA Y ÁREAS ESPECÍFICAS"},
                { "0257" , "F. ESP. PSIQUIATRIA"},
                { "0365" , "F. ESP. RADIODIAGNOSTICO"},
                { "0400" , "F. ESP. RADIOFARMACIA"},
                { "0375" , "F. ESP. RADIOFISICA HOSPITALARIA"},
                { "0367" , "F. ESP. REHABILITACION"},
                { "0303" , "F. ESP. REUMATOLOGIA"},
                { "0314" , "F. ESP. TRAUMATOLOGIA Y CIRUGIA ORTOPEDICA"},
                { "0311" , "F. ESP. UROLOGIA"},
                { "3101" , "FAC. ESP. PSICOLOGÍA CLÍNICA"},
                { "0019" , "FARMACEUTICO DE AREA"},
                { "3102" , "FARMACÉUTICO INSPECTOR"},
                { "0276" , "FISIOTERAPEUTA"},
                { "0325" , "FONTANERO"},
                { "3002" , "Facultativo Especialista en Medicina del Trabajo"},
                { "0484" , "GESTION FUNCION ADMINISTRATIVA"},
                { "0404" , "GOBERNANTA"},
                { "1001" , "HIGIENISTA DENTAL"},
                { "0516" , "INGENIERO TÉCNICO"},
                { "0096" , "LIMPIADORA"},
                { "0402" , "LOCUTOR C.I.C.U."},
                { "3003" , "Logopeda"},
                { "0246" , "MATRONA"},
                { "0418" , "MECANICO"},
                { "0004" , "MEDICO CONDUCTAS ADICTIVAS"},
                { "0244" , "MEDICO DE FAMILIA E.A.P."},
                { "0010" , "MEDICO DOCUMENTACION CLINICA Y ADMISION"},
                { "0020" , "MEDICO EQUIPO MOVIL"},
                { "0018" , "MEDICO PLANIFICACION FAMILIAR"},
                { "2001" , "MEDICO SAMU"},
                { "0006" , "MEDICO UNIDAD DE CORTA ESTANCIA"},
                { "0007" , "MEDICO UNIDAD DE PREVENCION CANCER DE MAMA"},
                { "0008" , "MEDICO UNIDAD HOSPITALIZACION A DOMICILIO"},
                { "0557" , "MEDICO URGENCIA HOSPITALARIA"},
                { "3103" , "MÉDICO INSPECTOR"},
                { "0279" , "ODONTOLOGOS DE PRIMARIA"},
                { "0009" , "OPERADOR CENTRAL"},
                { "0270" , "PEDIATRA"},
                { "0477" , "PEDIATRIA AP"},
                { "0433" , "PINCHE"},
                { "1054" , "PODÓLOGO/A"},
                { "0012" , "PROFESOR DE LOGOFONIA Y LOGOPEDIA"},
                { "0252" , "PSICOLOGO"},
                { "0013" , "PSICOLOGO CLINICO"},
                { "0014" , "PSICOLOGO DE CONDUCTAS ADICTIVAS"},
                { "0455" , "T.E. ANATOMIA PATOLOGICA"},
                { "0258" , "T.E. LABORATORIO"},
                { "0016" , "T.E. MEDICINA NUCLEAR"},
                { "0280" , "T.E. RADIODIAGNOSTICO"},
                { "0017" , "T.E. RADIOTERAPIA"},
                { "0483" , "TECNICO DE FUNCION ADMINISTRATIVA"},
                { "0015" , "TECNICO DE MANTENIMIENTO"},
                { "0095" , "TELEFONISTA"},
                { "0382" , "TERAPEUTA OCUPACIONAL"},
                { "1056" , "TÉCNICO EMERGENCIAS SANITARIAS"},
                { "1055" , "TÉCNICO ESPECIALISTA EN AUDIOLOGÍA-PROTÉSICA"},
                { "3008" , "TÉCNICO ESPECIALISTA EN DOCUMENTACIÓN SANITARIA"},
                { "3004" , "Técnico Intermedio en Prevención de Riesgos Laborales"},
                { "3005" , "Técnico Superior en Higiene del Trabajo"},
                { "3007" , "Técnico Superior en Psicosociología y Ergonomía del Trabajo"},
                { "3006" , "Técnico Superior en Seguridad en el Trabajo"},
                { "0442" , "VETERINARIO SALUD PÚBLICA"},
                { "1053" , "ÓPTICO-OPTOMETRISTA"},
            };
        }
        /// <summary>
        /// Returns the current wording of each category, keyed by code, and is the table
        /// GetCodByDesc searches. It holds codes with no older counterpart, such as "0088" and
        /// "8003". A current name can therefore resolve to a code that GetOldDescriptions has no
        /// description for.
        /// </summary>
        public static IDictionary<string, string> Get()
        {
            // Follows the same construction rules as the older table: a new instance per call,
            // unique keys or an ArgumentException at run time, and exact text matching apart from
            // case. Accents are not normalised, so accented and unaccented entries behave
            // differently. MEDICO SAMU needs an unaccented input, while MÉDICO CONDUCTAS ADICTIVAS
            // needs the accented É, because ToUpper keeps the accent and "MEDICO" does not equal
            // "MÉDICO".
            return new Dictionary<string, string>() {
                {"0088", "ADM. DE GESTIÓN SANITARIA GVA"},
                { "0087" , "ADMINISTRATIVO"},
                { "0002" , "ANALISTA PROGRAMADOR Y DE SISTEMAS"},
                { "1027" , "ANÁLISIS EPIDEMIOLÓGICOS Y ESTADÍSTICAS SAN"},
                { "0089" , "AUX. DE GESTIÓN SANITARIA GVA"},
                { "0011" , "AUXILIAR ADMINISTRATIVO"},
                { "1057" , "AUXILIAR DE FARMACIA"},
                { "0090" , "AUXILIAR DE S.P. DE LA ADMINISTRACIÓN DE LA GENERALITAT"},
                { "0003" , "CALEFACTOR"},
                { "9999" , "CATEGORIA NO INCLUIDA EN BOLSA"},
                { "9000" , "CATEGORIA NO OFERTADA EN  BTT"},
                { "0277" , "CELADOR"},
                { "0250" , "COCINERO"},
                { "0415" , "CONDUCTOR"},
                { "2002" , "CONDUCTOR CAMILLERO SAMU"},
                { "0260" , "CONDUCTOR D sin limitacion radio accion"},
                { "1052" , "DIETISTA-NUTRICIONISTA"},
                { "0323" , "ELECTRICISTA"},
                { "0247" , "EMPLEADO DE LAVANDERIA"},
                { "0285" , "ENFERMERA/O"},
                { "3000" , "ENFERMERA/O DE EMPRESA"},
                { "3001" , "ENFERMERA/O ESPECAILISTA EN ENFERMERÍA DE SALUD MENTAL"},
                { "3201" , "ENFERMERA/O ESPECIALISTA EN ENFERMERÍA GERIÁTRICA"},
                { "1051" , "ENFERMERA/O ESPECIALISTA ENFERMERÍA DEL TRABAJO"},
                { "1050" , "ENFERMERA/O ESPECIALISTA ENFERMERÍA FAMILIAR Y COMUNITARIA"},
                { "0246" , "ENFERMERA/O ESPECIALISTA OBSTÉTRICO-GINECOLÓGICA"},
                { "1028" , "ENFERMERA/O GESTIÓN SANITARIA Y SALUD PÚBLICA"},
                { "3100" , "ENFERMERA/O INSPECTOR"},
                { "2000" , "ENFERMERA/O SAMU"},
                { "3200" , "ENFERMERO/A ESPECIALISTA PEDIATRÍA"},
                { "8003" , "ENFERMEROS/AS JUBILADOS/AS DEL SNS MENOS 70 AÑOS"},
                { "1022" , "ESPECIALISTA SALUD PÚBLICA"},
                { "0443" , "F. ESP. ALERGOLOGIA"},
                { "0317" , "F. ESP. ANALISIS CLINICOS"},
                { "0364" , "F. ESP. ANATOMIA PATOLOGICA"},
                { "0371" , "F. ESP. ANESTESIOLOGIA / REANIMACION"},
                { "0459" , "F. ESP. ANGIOLOGIA Y CIRUGIA VASCULAR"},
                { "0306" , "F. ESP. APARATO DIGESTIVO / MEDICINA DIGESTIVA"},
                { "0037" , "F. ESP. BIOQUIMICA CLINICA"},
                { "0308" , "F. ESP. CARDIOLOGÍA"},
                { "0450" , "F. ESP. CIRUGIA CARDIOVASCULAR"},
                { "0370" , "F. ESP. CIRUGIA GENERAL Y DEL APARATO DIGESTIVO"},
                { "0451" , "F. ESP. CIRUGIA MAXILOFACIAL"},
                { "0449" , "F. ESP. CIRUGIA PEDIÁTRICA"},
                { "0473" , "F. ESP. CIRUGIA PLASTICA Y REPARADORA"},
                { "0486" , "F. ESP. CIRUGIA TORACICA"},
                { "0310" , "F. ESP. DERMATOLOGIA M-Q Y VENEREOLOGIA"},
                { "0305" , "F. ESP. ENDOCRINOLOGIA Y NUTRICION"},
                { "0362" , "F. ESP. FARMACIA HOSPITALARIA"},
                { "0350" , "F. ESP. FARMACOLOGIA CLINICA"},
                { "0460" , "F. ESP. GERIATRIA"},
                { "0463" , "F. ESP. HEMATOLOGIA Y HEMOTERAPIA"},
                { "0259" , "F. ESP. INMUNOLOGIA"},
                { "0368" , "F. ESP. MEDICINA INTENSIVA"},
                { "0302" , "F. ESP. MEDICINA INTERNA"},
                { "0476" , "F. ESP. MEDICINA NUCLEAR"},
                { "0363" , "F. ESP. MEDICINA PREVENTIVA Y SALUD PUBLICA"},
                { "0366" , "F. ESP. MICROBIOLOGIA Y PARASITOLOGIA"},
                { "0444" , "F. ESP. NEFROLOGIA"},
                { "0307" , "F. ESP. NEUMOLOGIA"},
                { "0452" , "F. ESP. NEUROCIRUGIA"},
                { "0441" , "F. ESP. NEUROFISIOLOGIA CLÍNICA"},
                { "0304" , "F. ESP. NEUROLOGIA"},
                { "0315" , "F. ESP. OBSTETRICIA / GINECOLOGIA"},
                { "0312" , "F. ESP. OFTALMOLOGIA"},
                { "0446" , "F. ESP. ONCOLOGIA MEDICA"},
                { "0457" , "F. ESP. ONCOLOGIA RADIOTERAPICA"},
                { "0313" , "F. ESP. OTORRINOLARINGOLOGIA"},
                { "0369" , "F. ESP. PEDIATRIA Y ÁREAS ESPECÍFICAS"},
                { "0257" , "F. ESP. PSIQUIATRIA"},
                { "0365" , "F. ESP. RADIODIAGNOSTICO"},
                { "0400" , "F. ESP. RADIOFARMACIA"},
                { "0375" , "F. ESP. RADIOFÍSICA HOSPITALARIA"},
                { "0367" , "F. ESP. REHABILITACION"},
                { "0303" , "F. ESP. REUMATOLOGIA"},
                { "0314" , "F. ESP. TRAUMATOLOGIA Y CIRUGIA ORTOPEDICA"},
                { "0311" , "F. ESP. UROLOGIA"},
                { "3101" , "FAC. ESP. PSICOLOGÍA CLÍNICA"},
                { "3002" , "FACULTATIVO ESPECIALISTA EN MEDICINA DEL TRABAJO"},
                { "8002" , "FACULTATIVOS/AS JUBILADOS/AS DEL SNS MENOS 70 AÑOS"},
                { "0019" , "FARMACEUTICO DE AREA"},
                { "1024" , "FARMACÉUTICO ADMÓN SANITARIA Y SALUD PÚBLICA"},
                { "1025" , "FARMACÉUTICO DE ADMINISTRACIÓN SANITARIA"},
                { "0276" ,"FISIOTERAPEUTA" },
                { "0325" , "FONTANERO"},
                { "0484" , "GESTION FUNCION ADMINISTRATIVA"},
                { "1061" , "GESTIÓN DE LA ADMÓN GRAL. SANITARIA"},
                { "1062" , "GESTIÓN SANIDAD AMBIENTAL"},
                { "1014" , "GESTIÓN SEGURIDAD ALIMENTARIA Y LABORATORIO"},
                { "0404" , "GOBERNANTA"},
                { "8000" , "GRADUADO MEDICINA AUNQUE CAREZCA DE ESPECIALIDAD"},
                { "8001" , "GRADUADOS EN ENFERMERÍA"},
                { "1001" , "HIGIENISTA DENTAL"},
                { "0001" , "INGENIERO DE APLICACIONES Y SISTEMAS"},
                { "0516" , "INGENIERO TÉCNICO"},
                { "3204" , "INGENIERO/A SUPERIOR"},
                { "3102" , "INSPECTOR FARMACÉUTICO"},
                { "3103" , "INSPECTOR MÉDICO"},
                { "1019" , "LABORATORIO ANÁLISIS MICROBIOLÓGICO"},
                { "0096" , "LIMPIADORA"},
                { "0402" , "LOCUTOR C.I.C.U."},
                { "3003" , "LOGOPEDA"},
                { "0418" , "MECÁNICO"},
                { "0244" , "MEDICO DE FAMILIA E.A.P."},
                { "0020" , "MEDICO EQUIPO MOVIL"},
                { "2001" , "MEDICO SAMU"},
                { "0557" , "MEDICO URGENCIA HOSPITALARIA"},
                { "0004" , "MÉDICO CONDUCTAS ADICTIVAS"},
                { "1060" , "MÉDICO DE ADMINISTRACIÓN SANITARIA"},
                { "1026" , "MÉDICO DE ADMÓN SANITARIA Y SALUD PÚBLICA"},
                { "0010" , "MÉDICO DOCUMENTACIÓN CLÍNICA Y ADMISIÓN"},
                { "0018" , "MÉDICO PLANIFICACIÓN FAMILIAR"},
                { "0006" , "MÉDICO UNIDAD DE CORTA ESTANCIA"},
                { "0007" , "MÉDICO UNIDAD DE PREVENCION CANCER DE MAMA"},
                { "0008" ,"MÉDICO UNIDAD HOSPITALIZACIÓN A DOMICILIO" },
                { "1032" , "NUTRICIONISTA/DIETISTA DE ADMINISTRACIÓN SANITARIA Y S.P."},
                { "0279" , "ODONTOLOGOS DE PRIMARIA"},
                { "3203" , "OPERADOR/A CÁMARA HIPERBÁRICA"},
                { "0270" , "PEDIATRA"},
                { "0477" , "PEDIATRIA AP"},
                { "3202" , "PERIODISTA"},
                { "0433" , "PINCHE"},
                { "1054" , "PODÓLOGO/A"},
                { "0012" ,"PROFESOR DE LOGOFONIA Y LOGOPEDIA" },
                { "0252" , "PSICOLOGO"},
                { "0013" , "PSICOLOGO CLINICO"},
                { "0014" , "PSICOLOGO DE CONDUCTAS ADICTIVAS"},
                { "1030" , "PSICÓLOGO/A DE ADMINISTRACIÓN SANITARIA Y S.P."},
                { "0091" , "SUBALTERNO DE GESTIÓN SANITARIA GVA"},
                { "1058" , "SUPERIOR DE ADMINISTRACIÓN GENERAL SANITARIA"},
                { "1020" , "SUPERIOR LABORATORIO DE ANÁLISIS QUIMICO"},
                { "1059" , "SUPERIOR SANIDAD AMBIENTAL"},
                { "1015" , "SUPERIOR SEGURIDAD ALIMENTARIA"},
                { "0455" , "T.E. ANATOMIA PATOLOGICA"},
                { "0258" , "T.E. LABORATORIO"},
                { "0016" , "T.E. MEDICINA NUCLEAR"},
                { "0280" , "T.E. RADIODIAGNOSTICO"},
                { "0017" , "T.E. RADIOTERAPIA"},
                { "0095" ,"TELEFONISTA" },
                { "0382" ,"TERAPEUTA OCUPACIONAL" },
                { "0057" , "TRABAJADOR SOCIAL"},
                { "1031" , "TRABAJADOR/A SOCIAL DE ADMINISTRACIÓN SANITARIA Y S.P."},
                { "0483" , "TÉCNICO DE FUNCION ADMINISTRATIVA"},
                { "0009" , "TÉCNICO DE INFORMATICA"},
                { "0015" , "TÉCNICO DE MANTENIMIENTO"},
                { "1056" , "TÉCNICO EMERGENCIAS SANITARIAS"},
                { "1055" , "TÉCNICO ESPECIALISTA EN AUDIOLOGÍA-PROTÉSICA"},
                { "3008" , "TÉCNICO ESPECIALISTA EN DOCUMENTACIÓN SANITARIA"},
                { "3004" , "TÉCNICO INTERMEDIO EN PREVENCIÓN DE RIESGOS LABORALES"},
                { "3005" , "TÉCNICO SUPERIOR EN HIGIENE DEL TRABAJO"},
                { "3007" , "TÉCNICO SUPERIOR EN PSICOSOCIOLOGÍA Y ERGONOMÍA DEL TRABAJO"},
                { "3006" , "TÉCNICO SUPERIOR EN SEGURIDAD EN EL TRABAJO"},
                { "1029" , "TÉCNICO/A EN COMUNICACIÓN DE ADMINISTRACIÓN SANITARIA Y S.P."},
                { "0275" , "TÉCNICO/A EN CUIDADOS AUXILIARES DE ENFERMERÍA"},
                { "0442" , "VETERINARIO SALUD PÚBLICA"},
                { "1053" , "ÓPTICO-OPTOMETRISTA"}
            };
        }

        /// <summary>
        /// Finds the code whose current description equals desc, ignoring case by upper-casing both
        /// sides with the current culture. The search is a linear scan over a freshly built table,
        /// not a hashed lookup. Example: "celador" becomes "CELADOR", which equals the value stored
        /// under "0277", so "0277" is returned. When nothing matches, FirstOrDefault yields the
        /// default key-value pair, whose Key is null, so the method returns null rather than
        /// throwing.
        /// </summary>
        public static string GetCodByDesc(string desc)
        {
            // desc must not be null, because desc.ToUpper() runs inside the predicate for the
            // first entry and would throw NullReferenceException. If two entries ever shared a
            // description, the first one enumerated would be returned.
            return Get().FirstOrDefault(x => x.Value.ToUpper() == desc.ToUpper()).Key;
        }
        /// <summary>
        /// Runs the same lookup against the older wording, so an old name yields the code Get now
        /// uses. Example: "matrona" becomes "MATRONA", which matches "0246"; Get lists that code as
        /// ENFERMERA/O ESPECIALISTA OBSTÉTRICO-GINECOLÓGICA.
        /// </summary>
        public static string GetCodByOldDesc(string desc)
        {
            // As in GetCodByDesc, a description found in neither case form returns null and a null
            // desc throws NullReferenceException. A current-only name such as ENFERMERA/O SAMU
            // returns null here, even though GetCodByDesc finds it.
            return GetOldDescriptions().FirstOrDefault(x => x.Value.ToUpper() == desc.ToUpper()).Key;
        }
    }
}
