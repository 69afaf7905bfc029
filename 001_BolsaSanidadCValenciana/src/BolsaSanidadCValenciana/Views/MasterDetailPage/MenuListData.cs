/*
 * Builds the side-menu entries, each pairing a label and an icon name with the page type to open
 * when the entry is tapped. Entries are added in a fixed order, so positions in the list are
 * stable and other code selects entries by index. The five personal entries, from "Ficha personal"
 * to "Mis contratos", appear only when a personal record is stored in the application properties
 * under "fichaPersonal", and so do the provisional and forecast entries before sign-out.
 */
using BolsaSanidadCV;
using System.Collections.Generic;
using BolsaSanidadCV.Views;
using BolsaSanidadCValenciana.Views;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views.MasterDetailPage
{
    /// <summary>
    /// Because the class is a List, an instance can be bound directly as a ListView items source.
    /// The stored properties are checked only when the constructor runs, so an instance made before
    /// a record is saved lacks the personal entries.
    /// </summary>
    public class MenuListData : List<MenuItemExtend>
    {
        public MenuListData()
        {
            Add(new MenuItemExtend { Text = "Foro", Icon = "users", TargetType = typeof(ForoPage) });
            Add(new MenuItemExtend { Text = "Noticias", Icon = "newspaper", TargetType = typeof(NoticiasPage) });
            Add(new MenuItemExtend { Text = "Web Oficial GVA", Icon = "newspaper", TargetType = typeof(NavegacionWebOficialPage) });
            // With the record present, the personal entries take indexes 3 to 7 and every later
            // entry shifts by five. Without it, index 3 is "Disponibles por arriba".
            if (App.Current.Properties.ContainsKey("fichaPersonal"))
            {
                Add(new MenuItemExtend { Text = "Ficha personal", Icon = "user", TargetType = typeof(FichaPersonalPage) });
                Add(new MenuItemExtend { Text = "Departamentos", Icon = "hospital", TargetType = typeof(DepartamentosPage) });
                Add(new MenuItemExtend { Text = "Baremación", Icon = "chart", TargetType = typeof(BaremacionPage) });
                Add(new MenuItemExtend { Text = "Situación laboral", Icon = "user", TargetType = typeof(SituacionLaboralPage) });
                Add(new MenuItemExtend { Text = "Mis contratos", Icon = "file", TargetType = typeof(MisContratosPage) });
            }
            Add(new MenuItemExtend { Text = "Disponibles por arriba", Icon = "users", TargetType = typeof(DisponibleArribaPage) });
            Add(new MenuItemExtend { Text = "Activos por bajo", Icon = "plug", TargetType = typeof(ActivosAbajoPage) });
            Add(new MenuItemExtend { Text = "Buscador de contratos", Icon = "files", TargetType = typeof(ContratosFechaPage) });
            Add(new MenuItemExtend { Text = "Buscador Oposiciones", Icon = "files", TargetType = typeof(OposicionesPage) });
            Add(new MenuItemExtend { Text = "Buscador Concurso Méritos", Icon = "files", TargetType = typeof(ConcursoMeritosPage) });
            Add(new MenuItemExtend { Text = "Puntos de corte", Icon = "scissors", TargetType = typeof(PuntosCortePage) });
            Add(new MenuItemExtend { Text = "Puntos de corte vacantes", Icon = "scissors", TargetType = typeof(PuntosCorteVacantesPage) });
            Add(new MenuItemExtend { Text = "Info de interés", Icon = "help", TargetType = typeof(InformacionPage) });
            Add(new MenuItemExtend { Text = "Videos tutoriales", Icon = "video", TargetType = typeof(CanalYoutube) });
            Add(new MenuItemExtend { Text = "Notificaciones", Icon = "bell", TargetType = typeof(NotificacionesPage) });
            if (App.Current.Properties.ContainsKey("fichaPersonal"))
            {
                Add(new MenuItemExtend { Text = "Ficha provisional", Icon = "user", TargetType = typeof(FichaPersonalProvisionalPage) });
                Add(new MenuItemExtend { Text = "Departamentos provisional", Icon = "hospital", TargetType = typeof(DepartamentosProvisionalPage) });
                Add(new MenuItemExtend { Text = "Baremación provisional", Icon = "chart", TargetType = typeof(BaremacionProvisionalPage) });
                Add(new MenuItemExtend { Text = "Disponibles especiales", Icon = "users", TargetType = typeof(DisponibleArribaEspecialPage) });
                Add(new MenuItemExtend { Text = "Previsión de trabajo", Icon = "chart", TargetType = typeof(PrevisionTrabajoDepartamentosPage) });
                Add(new MenuItemExtend { Text = "Previsión de puntos", Icon = "chart", TargetType = typeof(PrevisionTrabajoPuntosDepartamentosPage) });
            }
            // Sign-out is added last. When it is tapped, RootPage recognises it by its target
            // type, not by its position.
            Add(new MenuItemExtend { Text = "Cerrar sesión", Icon = "sign_out", TargetType = typeof(SignOutPage) });
        }
    }
}
