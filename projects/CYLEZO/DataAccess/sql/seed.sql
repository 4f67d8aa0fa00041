-- Dictionary data. Type 1: user groups (values of CYLEZO.GeneralUseLibrary.UserGroup).
insert into dictionary (id_dictionary_type, id_dictionary_value, dictionary_value) values
    (1, 1, 'Адміністратор'),
    (1, 2, 'Користувач'),
    (1, 3, 'Аудитор'),
    (1, 4, 'Підписант'),
    (1, 5, 'Користувач ключа')
on conflict do nothing;
